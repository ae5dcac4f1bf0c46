using System;

namespace Game.Infrastructure.Core.Player.Movement.States
{
    /// <summary>
    /// One movement state: Tick moves the player and returns the state to switch to (itself to
    /// stay).
    /// </summary>
    public abstract class PlayerMovementState
    {
        public event Action<PlayerMovementContext> Entered;
        public event Action<PlayerMovementContext> Exited;

        public virtual void Enter(PlayerMovementContext context) => Entered?.Invoke(context);
        public virtual void Exit(PlayerMovementContext context) => Exited?.Invoke(context);

        public abstract PlayerMovementState Tick(PlayerMovementContext context, float deltaTime);

        /// <summary>
        /// Walks along the ground at the given speed and applies gravity.
        /// </summary>
        protected static void MoveOnGround(PlayerMovementContext context, float speed, float deltaTime)
        {
            context.Speed = speed;

            var direction = context.GetHorizontalMoveDirection();
            var velocity = direction * speed;

            velocity.y = context.CharacterController.isGrounded && context.Velocity.y <= 0f
                ? -context.GroundStickSpeed
                : context.Velocity.y - context.Gravity * deltaTime;

            context.Velocity = velocity;
            context.CharacterController.Move(velocity * deltaTime);
        }

        /// <summary>
        /// The state a grounded player should be in for the current input.
        /// </summary>
        protected static PlayerMovementState ChooseGroundState(PlayerMovementContext context)
        {
            if (!context.HasGravity)
                return context.ZeroGravityState;

            if (context.ConsumeJump() && context.CharacterController.isGrounded && !context.CrouchHeld)
                return context.JumpingState;

            if (context.CrouchHeld)
                return context.CrouchState;

            if (context.InputSystem.MoveDirection.sqrMagnitude < 0.01f)
                return context.IdleState;

            return context.RunHeld ? context.RunningState : context.WalkingState;
        }
    }
}
