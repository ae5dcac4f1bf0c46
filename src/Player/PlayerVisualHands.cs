/*
 * Makes a hands model follow the player's head with lag and sway. Each frame it turns the hands
 * toward the head's facing with a spring-damper on angular velocity. It also kicks that velocity
 * with a tremble taken from how far a target transform rotated since the last frame. A second
 * spring moves only the hands' Y coordinate after the target's height. With IsUsing set, the
 * facing is flattened so the hands stay level.
 */
using UnityEngine;

namespace Game.Infrastructure.Core.Player
{
    public class PlayerVisualHands : MonoBehaviour
    {
        public bool IsUsing { get; set; }

        [SerializeField] private float _stiffness = 200f;
        [SerializeField] private float _damping = 15f;

        [SerializeField] private float _positionStiffness = 200f;
        [SerializeField] private float _positionDamping = 15f;

        [SerializeField] private float _trembleFromRotation = 1f;
        [SerializeField] private float _trembleFromXAxis = 1f;

        [SerializeField] private Transform _targetTransform;
        [SerializeField] private Transform _headTransform;

        private Vector3 _angularVelocity = Vector3.zero;

        private float _springY;
        private float _verticalVelocity;
        private float _positionOffsetY;
        
        private Quaternion _previousTargetRotation;

        private void Start()
        {
            _springY = transform.position.y;
            // The height gap at Start is kept, so the hands later settle at target Y plus this
            // offset rather than on the target itself.
            _positionOffsetY = transform.position.y - _targetTransform.position.y;
            _previousTargetRotation = _targetTransform.rotation;
        }

        private void Update()
        {
            var deltaRotation = _targetTransform.rotation * Quaternion.Inverse(_previousTargetRotation);
            _previousTargetRotation = _targetTransform.rotation;

            float rotAngle;
            Vector3 rotAxis;
            
            deltaRotation.ToAngleAxis(out rotAngle, out rotAxis);

            Vector3 tremble = Vector3.zero;

            // An identity delta can give a zero angle and a NaN axis, so tremble stays zero for a
            // still frame.
            if (rotAngle > 0.001f && !float.IsNaN(rotAxis.x))
            {
                float angleRad = rotAngle * Mathf.Deg2Rad;

                tremble = rotAxis * (angleRad * _trembleFromRotation);
                tremble += transform.right * (Vector3.Dot(rotAxis, transform.right) * angleRad * _trembleFromXAxis);
            }

            Vector3 targetForward = _headTransform.forward;

            if (IsUsing)
            {
                Vector3 horizontalForward = new Vector3(targetForward.x, 0, targetForward.z);

                if (horizontalForward.sqrMagnitude > 0.001f)
                {
                    targetForward = horizontalForward.normalized;
                }
                else
                {
                    // Looking almost straight up or down leaves a near-zero horizontal part. For
                    // example, forward (0, 0.9999, 0.014) has a squared length of about 0.0002, so
                    // the target's flattened forward is used instead.
                    targetForward = new Vector3(_targetTransform.forward.x, 0, _targetTransform.forward.z).normalized;
                }
            }

            Quaternion targetRotation = Quaternion.LookRotation(targetForward);
            Quaternion currentRotation = transform.rotation;

            Quaternion deltaRot = targetRotation * Quaternion.Inverse(currentRotation);

            float angle;
            Vector3 axis;
            deltaRot.ToAngleAxis(out angle, out axis);

            if (angle > 0.001f && !float.IsNaN(axis.x))
            {
                // ToAngleAxis yields 0 to 360 degrees; DeltaAngle maps 350 to -10, so the spring
                // turns the short way.
                angle = Mathf.DeltaAngle(0f, angle) * Mathf.Deg2Rad;

                Vector3 springForce = axis * (angle * _stiffness);
                Vector3 dampingForce = _angularVelocity * _damping;

                Vector3 finalForce = springForce - dampingForce;

                _angularVelocity += finalForce * Time.deltaTime;
                // The tremble is added straight to the velocity after the spring step, acting as a
                // one-frame kick.
                _angularVelocity += tremble;

                Quaternion stepRotation = Quaternion.AngleAxis(
                        _angularVelocity.magnitude * Mathf.Rad2Deg * Time.deltaTime,
                        _angularVelocity.normalized
                    );

                transform.rotation = stepRotation * currentRotation;
            }
            else
            {
                // Within 0.001 degrees the hands snap onto the target and stop, which also drops
                // that frame's tremble.
                transform.rotation = targetRotation;
                _angularVelocity = Vector3.zero;
            }

            float targetY = _targetTransform.position.y + _positionOffsetY;
            float diffY = targetY - _springY;

            // Example: 0.1 below the target, at rest, stiffness 200 and delta time 0.02 give a
            // velocity of 0.4, and Y rises 0.008 this frame.
            _verticalVelocity += (diffY * _positionStiffness - _verticalVelocity * _positionDamping) * Time.deltaTime;

            if (Mathf.Abs(diffY) < 0.001f && Mathf.Abs(_verticalVelocity) < 0.01f)
            {
                _springY = targetY;
                _verticalVelocity = 0f;
            }
            else
            {
                _springY += _verticalVelocity * Time.deltaTime;
            }

            Vector3 newPosition = transform.position;
            newPosition.y = _springY;
            transform.position = newPosition;
        }
    }
}
