/*
 * Hole repaired through the rotary screw minigame. Clients send turn amounts through a command,
 * and the server adds them up and calls Repair once they reach _spinsToTighten. The synced
 * in-progress item id chooses which patch visual shows, and the repaired flag hides the hole
 * visual and stops its audio.
 */
using System.Collections.Generic;
using Game.Infrastructure.Core.Interactions.World;
using Game.Infrastructure.Core.Player.Minigames;
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Items.RepairableItems.Hole
{
    public class Hole : BaseRepairableItem, IRotaryMinigameTarget
    {
        [SerializeField] private GameObject _holeVisual;
        [SerializeField] private AudioSource _audioSource;
        [SerializeField] private List<PatchVisual> _patchVisuals;
        [SerializeField] private float _spinsToTighten = 3f;
        [SyncVar] private float _currentProgress = 0f;
        
        public override float GetUseHoldTime(ItemData itemData)
        {
            var result = base.GetUseHoldTime(itemData);
            // A hold time of zero or less, including items with no accepted config, becomes
            // positive infinity instead.
            if (result <= 0) return float.PositiveInfinity;
            return result;
        }
        
        public void AddProgressFromClient(float amountToAdd)
        {
            CmdAddProgress(amountToAdd);
        }
        
        [Command(requiresAuthority = false)]
        public void CmdAddProgress(float amountToAdd)
        {
            // Any client can call this, so the server drops calls after repair and amounts that
            // PlayerScrewMinigame.IsTurn rejects.
            if (IsRepaired || !PlayerScrewMinigame.IsTurn(amountToAdd)) return;
            
            _currentProgress += amountToAdd;
            
            if (_currentProgress >= _spinsToTighten)
            {
                // Clamped at the target: with 3 spins and 2.6 progress, adding 0.5 gives 3.1,
                // which is stored as 3, and then Repair runs.
                _currentProgress = _spinsToTighten;
                Repair();
            }
        }

        protected override void OnRepairInProgressChanged(int oldId, int newId)
        {
            base.OnRepairInProgressChanged(oldId, newId);

            foreach (var patchVisual in _patchVisuals)
            {
                if (patchVisual.VisualPrefab != null)
                {
                    // Only the patch whose item Id equals newId stays active; an id that matches
                    // no patch hides every patch.
                    patchVisual.VisualPrefab.SetActive(patchVisual.ItemData.Id == newId);
                }
            }
        }
        
        protected override void OnRepairedStateChanged(bool oldState, bool newState)
        {
            base.OnRepairedStateChanged(oldState, newState);
            
            if (_holeVisual != null)
            {
                _holeVisual.SetActive(!newState);
            }

            if (_audioSource != null && newState)
            {
                _audioSource.Stop();
            }
        }
    }
}
