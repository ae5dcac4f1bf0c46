/*
 * One screw of a Ventilation, tightened through the rotary minigame. Turn amounts from clients
 * reach CmdAddProgress on the server, which adds them up to _spinsToTighten and then repairs. The
 * synced progress becomes ProgressRatio for the visuals, and each repair asks the parent to check
 * whether all screws are done.
 */
using Game.Infrastructure.Core.Interactions.World;
using Game.Infrastructure.Core.Player.Minigames;
using Mirror;
using R3;
using UnityEngine;

namespace Game.Infrastructure.Core.Items.RepairableItems.Ventilation
{
    public class VentilationScrew : BaseRepairableItem, IRotaryMinigameTarget
    {
        [SerializeField] private float _spinsToTighten = 3f;
        [SyncVar(hook = nameof(OnProgressChanged))]
        private float _currentProgress = 0f;

        private readonly ReactiveProperty<float> _progressRatio = new(0f);
        public ReadOnlyReactiveProperty<float> ProgressRatio => _progressRatio;

        /// <summary>
        /// Set only through Setup on the server, so it stays null on clients.
        /// </summary>
        private Ventilation _parentVentilation;

        [Server]
        public void Setup(Ventilation parent)
        {
            _parentVentilation = parent;
        }
        
        public override float GetUseHoldTime(ItemData itemData)
        {
            return float.PositiveInfinity;
        }
        
        public void AddProgressFromClient(float amountToAdd)
        {
            CmdAddProgress(amountToAdd);
        }
        
        [Command(requiresAuthority = false)]
        public void CmdAddProgress(float amountToAdd)
        {
            if (IsRepaired || !PlayerScrewMinigame.IsTurn(amountToAdd)) return;
            
            _currentProgress += amountToAdd;
            
            if (_currentProgress >= _spinsToTighten)
            {
                _currentProgress = _spinsToTighten;
                Repair();
            }
        }
        
        [Server]
        public override void Repair()
        {
            base.Repair();
            // Runs even when base.Repair returned early because the screw was already repaired.
            if (_parentVentilation != null)
            {
                _parentVentilation.CheckAllScrews();
            }
        }

        private void OnProgressChanged(float oldVal, float newVal)
        {
            // For example, 1.5 progress over 3 spins gives 0.5; the clamp in CmdAddProgress caps
            // the ratio at 1.
            _progressRatio.Value = newVal / _spinsToTighten;
        }
    }
}
