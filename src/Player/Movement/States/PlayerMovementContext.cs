/*
 * Holds everything the movement states share: one instance of each state, tuning values, input
 * flags and the current velocity. Tick asks the current state for the next one and switches only
 * when it is a different object. SetState calls Exit on the old state and then Enter on the new
 * one.
 */
using Game.Infrastructure.Core.Input;
using UnityEngine;

namespace Game.Infrastructure.Core.Player.Movement.States
{
    /// <summary>
    /// What the movement states share: input, tuning, the controller and the current velocity.
    /// </summary>
    public class PlayerMovementContext
    {
        /// <summary>
        /// Each state is a single instance compared by reference, so a state that returns itself
        /// stays without Exit or Enter being called.
        /// </summary>
        public readonly IdleState IdleState = new IdleState();
        public readonly WalkingState WalkingState = new WalkingState();
        public readonly RunningState RunningState = new RunningState();
        public readonly JumpingState JumpingState = new JumpingState();
        public readonly CrouchState CrouchState = new CrouchState();
        public readonly ZeroGravityState ZeroGravityState = new ZeroGravityState();
        public readonly WheelState WheelState = new WheelState();

        public PlayerMovementState CurrentState { get; private set; }

        public IInputSystem InputSystem { get; set; }
        public CharacterController CharacterController { get; }
        public Transform Body { get; }
        public Transform CameraTransform { get; }

        public float WalkSpeed;
        public float RunSpeed;
        public float CrouchSpeed;
        public float JumpSpeed;
        public float Gravity;
        /// <summary>
        /// Downward speed used while grounded to keep the controller on the floor; ZeroGravityState
        /// checks for this exact value.
        /// </summary>
        public float GroundStickSpeed = 2f;
        public float ZeroGravityAcceleration;
        public float ZeroGravityDrag;

        /// <summary>
        /// The speed the current state moves at.
        /// </summary>
        public float Speed { get; set; }
        public Vector3 Velocity { get; set; }

        public bool RunHeld { get; set; }
        public bool CrouchHeld { get; set; }
        public bool JumpRequested { get; set; }
        /// <summary>
        /// True until the first probe, so the player starts out on the ground.
        /// </summary>
        public bool HasGravity { get; set; } = true;

        public PlayerMovementContext(CharacterController characterController, Transform body, Transform cameraTransform)
        {
            CharacterController = characterController;
            Body = body;
            CameraTransform = cameraTransform;
            // The first state is set without Enter being called.
            CurrentState = IdleState;
        }

        /// <summary>
        /// Reads and clears the flag, so a press is used once; a press made during a jump waits
        /// until landing, where ChooseGroundState consumes it.
        /// </summary>
        public bool ConsumeJump()
        {
            bool requested = JumpRequested;
            JumpRequested = false;
            return requested;
        }

        /// <summary>
        /// Move input turned into a world direction on the body's horizontal plane.
        /// </summary>
        public Vector3 GetHorizontalMoveDirection()
        {
            var input = InputSystem.MoveDirection;
            // The vectors are projected flat and normalized, so a tilted body still moves level at
            // full speed.
            var forward = Vector3.ProjectOnPlane(Body.forward, Vector3.up).normalized;
            var right = Vector3.ProjectOnPlane(Body.right, Vector3.up).normalized;
            // Example: an input of (1, 1) would have a length of about 1.41 and is clamped to 1,
            // so diagonal movement is not faster.
            return Vector3.ClampMagnitude(forward * input.y + right * input.x, 1f);
        }

        public void Tick(float deltaTime)
        {
            var next = CurrentState.Tick(this, deltaTime);
            if (next != CurrentState)
                SetState(next);
        }

        public void SetState(PlayerMovementState state)
        {
            // The old state exits before the new one enters, so Exited listeners run before
            // Entered ones.
            CurrentState.Exit(this);
            CurrentState = state;
            CurrentState.Enter(this);
        }
    }
}
