/*
 * Walking on the ground: moves at WalkSpeed with gravity, then the ground rules choose the next
 * state.
 */
namespace Game.Infrastructure.Core.Player.Movement.States
{
    public class WalkingState : PlayerMovementState
    {
        public override PlayerMovementState Tick(PlayerMovementContext context, float deltaTime)
        {
            MoveOnGround(context, context.WalkSpeed, deltaTime);
            return ChooseGroundState(context);
        }
    }
}
