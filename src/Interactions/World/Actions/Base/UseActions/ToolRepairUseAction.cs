/*
 * Adds the screw minigame to tool-based repair. Starting on a VentilationScrew opens the player's
 * minigame for that screw. Stopping closes it whatever the target is. Completion is inherited, so
 * finishing still repairs the target and consumes the held item.
 */
using Game.Infrastructure.Core.Items.RepairableItems.Ventilation;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Player.Minigames;
using JetBrains.Annotations;
using Mirror;
using System;
using UnityEngine;

namespace Game.Infrastructure.Core.Interactions.World.Actions.Base.UseActions
{
    [Serializable]
    public class ToolRepairUseAction : RepairTargetUseAction
    {
        public override void StartUse(SteamPlayer steamPlayer, [CanBeNull]NetworkBehaviour target)
        {
            var repairable = GetRepairable(target);
            if (repairable != null)
            {
                int itemId = GetCurrentItemId(steamPlayer);
                repairable.SetRepairInProgress(itemId);

                // The minigame starts only for a VentilationScrew and only when the player has a
                // PlayerScrewMinigame; other repairables just get the in-progress mark.
                if (repairable is VentilationScrew screw && steamPlayer.TryGetComponent(out PlayerScrewMinigame minigame))
                    minigame.TargetStartMinigame(screw);
            }
        }

        public override void StopUse(SteamPlayer steamPlayer, [CanBeNull]NetworkBehaviour target)
        {
            var repairable = GetRepairable(target);
            if (repairable != null)
                repairable.SetRepairInProgress(-1);

            // This runs outside the null check, so a player's minigame is stopped even when the
            // target no longer resolves to a repairable.
            if (steamPlayer.TryGetComponent(out PlayerScrewMinigame minigame))
                minigame.TargetStopMinigame();
        }
    }
}
