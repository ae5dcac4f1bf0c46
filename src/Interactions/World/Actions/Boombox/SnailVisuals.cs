/*
 * Snail animation layered on the boombox visuals. The snail hides while the holder aims and comes
 * out otherwise. It dances by mapping the playing track to an animator integer. The first state
 * that reports it stuck freezes the item's physics, turns off its unreliable network transform and
 * places it at the stored pose under the parent found by net id. Hide and get-out go through
 * _isHidingState so a trigger fires only on a real change. SnailData extends BoomboxData with the
 * stuck flag, the parent id and the pose.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using System.Linq;
using Game.Infrastructure.Core.Interactions.World.Actions.Base;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;
using Game.Infrastructure.Utils;

namespace Game.Infrastructure.Core.Interactions.World.Actions.Boombox
{
    public class SnailVisuals : BoomboxVisuals
    {
        [SerializeField]
        private Animator _animator;
        
        /// <summary>
        /// Seconds to wait, when the snail has no WorldItem parent, before it comes out of the hide
        /// pose.
        /// </summary>
        [SerializeField]
        private float _getOutDelay = 2f;

        /// <summary>
        /// Maps a track index to the DanceIndex value. Indices wrap around the list length.
        /// </summary>
        [SerializeField]
        private List<int> _trackToDanceMapping;

        private readonly int HideTrigger = Animator.StringToHash("Hide");
        private readonly int GetOutTrigger = Animator.StringToHash("GetOut");
        private readonly int DanceIndexParam = Animator.StringToHash("DanceIndex");

        /// <summary>
        /// Cleared after the first UpdateData, so a snail that is already stuck when first seen
        /// snaps to Idle instead of playing the get-out animation.
        /// </summary>
        private bool _isFirstUpdate = true;
        private bool _isAiming = false;
        private bool _isStuck = false;
        private bool _isHidingState = false;
        private bool _isPlaying;
        private int _trackIndex;
        
        void Start()
        {
            // Without a WorldItem parent, the snail starts hidden and comes out after the delay
            // unless the holder is aiming. With one, it starts hidden only when it is not stuck.
            if (GetComponentInParent<WorldItem>() == null)
            {
                _isHidingState = true;
                _animator?.Play("HidePose", -1, 0f);
                HandlePickupRoutine().Forget();
            }
            else
            {
                if (!_isStuck)
                {
                    _isHidingState = true;
                    _animator?.Play("HidePose", -1, 0f);
                }
            }
        }

        private async UniTaskVoid HandlePickupRoutine()
        {
            // Uses the component's destroy token, so the wait is cancelled if the object is
            // destroyed first.
            await UniTask.Delay(TimeSpan.FromSeconds(_getOutDelay), cancellationToken: destroyCancellationToken);
            if (!_isAiming)
            {
                TriggerGetOut();
            }
        }

        public override void OnAimAction(bool isAiming)
        {
            // Aiming hides the snail and releasing brings it out. Each trigger method ignores the
            // call when the snail is already in that state.
            base.OnAimAction(isAiming);
            _isAiming = isAiming;
            if (isAiming)
                TriggerHide();
            else
                TriggerGetOut();
        }

        public override void UpdateData(byte[] state)
        {
            base.UpdateData(state);
            // The base visuals always receive the state. Snail handling stops here when the state
            // is empty.
            if (state == null || state.Length == 0) return;
            var data = ItemStateData.Deserialize<SnailData>(state);
            _isPlaying = data.IsPlaying;
            _trackIndex = data.TrackIndex;

            // _isStuck is set here and never cleared in this class, so this block runs only for
            // the first stuck state seen.
            if (data.IsStuck && !_isStuck)
            {
                _isStuck = true;
                if (_isFirstUpdate)
                {
                    _isHidingState = false;
                    if (_animator != null)
                    {
                        _animator.ResetTrigger(HideTrigger);
                        _animator.ResetTrigger(GetOutTrigger);
                        _animator.Play("Idle", -1, 0f); 
                    }
                }
                else
                {
                    TriggerGetOut();
                }

                var worldItem = GetComponentInParent<WorldItem>();
                if (worldItem != null)
                {
                    var itemRigidbody = worldItem.GetComponent<Rigidbody>();
                    if (itemRigidbody != null)
                    {
                        itemRigidbody.linearVelocity = Vector3.zero;
                        itemRigidbody.angularVelocity = Vector3.zero;
                        itemRigidbody.useGravity = false;
                        itemRigidbody.isKinematic = true;
                        itemRigidbody.interpolation = RigidbodyInterpolation.None;
                    }
                    if (worldItem.Collider != null)
                    {
                        worldItem.Collider.isTrigger = true;

                    }
                    // Disabling NetworkTransformUnreliable stops synced transform values from
                    // being written over the pose set below.
                    var networkTransform = worldItem.GetComponent<NetworkTransformUnreliable>();
                    if (networkTransform != null) networkTransform.enabled = false;
                    // Net id 0 means no parent, as written by the collision action. An id that is
                    // not in NetworkClient.spawned also leaves the item unparented, and the stored
                    // values are then applied as world values.
                    if (data.ParentNetId != 0 && NetworkClient.spawned.TryGetValue(data.ParentNetId, out var parentIdentity))
                    {
                        worldItem.transform.SetParent(parentIdentity.transform);
                    }
                    else
                    {
                        worldItem.transform.SetParent(null);
                    }
                    // With a null parent, localPosition and localRotation are the same as world
                    // position and rotation.
                    worldItem.transform.localPosition = data.Position;
                    worldItem.transform.localRotation = data.Rotation;
                }
            }
            UpdateDanceState();
            _isFirstUpdate = false;
        }
        
        private void UpdateDanceState()
        {
            if (_animator == null) return;

            int mappedValue = 0; 
            
            if (_isPlaying && !_isHidingState && _trackToDanceMapping != null && _trackToDanceMapping.Count > 0)
            {
                // Also wraps negative indices. With 3 entries, track 4 gives index 1 and track -1
                // gives (-1 + 3) % 3 = 2.
                int index = (_trackIndex % _trackToDanceMapping.Count + _trackToDanceMapping.Count) % _trackToDanceMapping.Count;
                mappedValue = _trackToDanceMapping[index];
            }
            _animator.SetInteger(DanceIndexParam, mappedValue);
        }

        private void TriggerHide()
        {
            // Does nothing when already hidden, so repeated aim events do not restart the
            // animation. Resetting GetOut first keeps a pending get-out from firing after the
            // hide.
            if (_isHidingState || _animator == null) return;
            _isHidingState = true;
            _animator.ResetTrigger(GetOutTrigger);
            _animator.SetTrigger(HideTrigger);
            UpdateDanceState();
        }

        private void TriggerGetOut()
        {
            // Does nothing unless hidden. Resetting Hide keeps a pending hide from firing after
            // the get-out.
            if (!_isHidingState || _animator == null) return;
            _isHidingState = false;
            _animator.ResetTrigger(HideTrigger);
            _animator.SetTrigger(GetOutTrigger);
            UpdateDanceState();
        }
    }
    
    [Serializable]
    public class SnailData : BoomboxData
    {
        public bool IsStuck = false;
        /// <summary>
        /// 0 means no networked parent. Any other value is the parent's Mirror netId.
        /// </summary>
        public uint ParentNetId = 0;
        /// <summary>
        /// The pose is kept as plain floats, and the Vector3 and Quaternion properties are excluded
        /// from JSON, so the payload carries only these numbers.
        /// </summary>
        public float Px, Py, Pz;
        public float Rx, Ry, Rz, Rw;
        
        [JsonIgnore] public Vector3 Position 
        { 
            get => new Vector3(Px, Py, Pz); 
            set { Px = value.x; Py = value.y; Pz = value.z; } 
        }
        
        [JsonIgnore] public Quaternion Rotation 
        { 
            get => new Quaternion(Rx, Ry, Rz, Rw); 
            set { Rx = value.x; Ry = value.y; Rz = value.z; Rw = value.w; } 
        }
    }
}
