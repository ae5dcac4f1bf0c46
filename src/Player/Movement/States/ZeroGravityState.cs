using UnityEngine;

namespace Game.Infrastructure.Core.Player.Movement.States
{
    /// <summary>
    /// Floating: input pushes along the camera's axes, a jump kicks up and crouch pushes down, and the
    /// velocity slowly damps out.
    /// </summary>
    public class ZeroGravityState : PlayerMovementState
    {
        public override void Enter(PlayerMovementContext context)
        {
            // The player's speed carries over, but not the ground stick that held it to the floor.
            var velocity = context.Velocity;
            if (velocity.y == -context.GroundStickSpeed) velocity.y = 0f;
            context.Velocity = velocity;
            base.Enter(context);
        }

        public override PlayerMovementState Tick(PlayerMovementContext context, float deltaTime)
        {
            var input = context.InputSystem.MoveDirection;
            var camera = context.CameraTransform;
            var push = camera.forward * input.y + camera.right * input.x;

            if (context.CrouchHeld) push -= Vector3.up;

            var velocity = context.Velocity + Vector3.ClampMagnitude(push, 1f) * (context.ZeroGravityAcceleration * deltaTime);
            if (context.ConsumeJump()) velocity += Vector3.up * context.JumpSpeed;
            velocity *= Mathf.Max(0f, 1f - context.ZeroGravityDrag * deltaTime);
            velocity = Vector3.ClampMagnitude(velocity, context.RunSpeed);

            context.Speed = velocity.magnitude;
            context.Velocity = velocity;
            context.CharacterController.Move(velocity * deltaTime);

            return context.HasGravity ? context.IdleState : this;
        }
    }
}
