/*
 * Running on the ground: moves at RunSpeed with gravity, then the ground rules choose the next
 * state.
 */
namespace Game.Infrastructure.Core.Player.Movement.States
{
    public class RunningState : PlayerMovementState
    {
        public override PlayerMovementState Tick(PlayerMovementContext context, float deltaTime)
        {
            MoveOnGround(context, context.RunSpeed, deltaTime);
            return ChooseGroundState(context);
        }
    }
}
