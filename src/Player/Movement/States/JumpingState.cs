/*
 * The airborne state after a jump: entering it sets the upward speed, and each tick walks or runs
 * in the air.
 */
namespace Game.Infrastructure.Core.Player.Movement.States
{
    public class JumpingState : PlayerMovementState
    {
        public override void Enter(PlayerMovementContext context)
        {
            var velocity = context.Velocity;
            // Only the vertical speed is replaced, so horizontal speed carries into the jump.
            velocity.y = context.JumpSpeed;
            context.Velocity = velocity;
            base.Enter(context);
        }

        public override PlayerMovementState Tick(PlayerMovementContext context, float deltaTime)
        {
            MoveOnGround(context, context.RunHeld ? context.RunSpeed : context.WalkSpeed, deltaTime);

            if (!context.HasGravity)
                return context.ZeroGravityState;

            // Landing needs both grounded and not rising, so a frame that still touches the ground
            // while going up stays in the jump.
            if (context.CharacterController.isGrounded && context.Velocity.y <= 0f)
                return ChooseGroundState(context);

            return this;
        }
    }
}
