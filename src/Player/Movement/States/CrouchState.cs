/*
 * Crouched movement: each tick moves at CrouchSpeed with gravity, then the shared ground rules
 * choose the next state.
 */
namespace Game.Infrastructure.Core.Player.Movement.States
{
    public class CrouchState : PlayerMovementState
    {
        public override PlayerMovementState Tick(PlayerMovementContext context, float deltaTime)
        {
            MoveOnGround(context, context.CrouchSpeed, deltaTime);
            return ChooseGroundState(context);
        }
    }
}
