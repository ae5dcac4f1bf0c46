/*
 * Collision action that drains a battery on hard impacts. A collision at or above the velocity
 * threshold lowers BatteryData.Charge by a fixed amount, never below zero, plays the discharge
 * sound on the item and returns the new serialized state.
 */
using System;
using Game.Infrastructure.Core.Interactions.World.Actions.Base;
using UnityEngine;

namespace Game.Infrastructure.Core.Interactions.World.Actions.Battery
{
    [Serializable]
    public class DamageBatteryOnCollisionAction : ItemCollideAction
    {
        [SerializeField]
        private string _dischargeSoundName = "discharge";
        
        [SerializeField]
        private float _decreaseAmount = 15f;
        
        [SerializeField]
        private float _minCollisionVelocity = 3f;

        public override byte[] OnCollisionEnterHandler(Collision collision, WorldItem item)
        {
            if (collision.relativeVelocity.magnitude < _minCollisionVelocity)
            {
                return item.State;
            }

            var data = ItemStateData.Deserialize<BatteryData>(item.State);
            
            // An empty battery is returned untouched, and no sound is played.
            if (data.Charge <= 0) return item.State; 

            // Floored at zero. For example, charge 10 with an amount of 15 becomes 0, not -5.
            data.Charge = Math.Max(data.Charge - _decreaseAmount, 0);
                
            var soundHash = Animator.StringToHash(_dischargeSoundName);
            item.RpcPlaySound(soundHash);

            return data.Serialize();
        }
        
    }
}
