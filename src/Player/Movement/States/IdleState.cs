/*
 * Standing still: a speed of 0 still applies gravity and the ground stick, then the ground rules
 * choose the next state.
 */
namespace Game.Infrastructure.Core.Player.Movement.States
{
    public class IdleState : PlayerMovementState
    {
        public override PlayerMovementState Tick(PlayerMovementContext context, float deltaTime)
        {
            MoveOnGround(context, 0f, deltaTime);
            return ChooseGroundState(context);
        }
    }
}
