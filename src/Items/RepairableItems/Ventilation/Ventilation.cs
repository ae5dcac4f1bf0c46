/*
 * Ventilation that is repaired by tightening all of its screws. When the server starts it, one
 * screw is spawned per anchor. Each screw is linked back to this object, placed in the same scene
 * and added to the synced SpawnedScrews list that the visuals read.
 */
using System.Collections.Generic;
using Game.Infrastructure.Networks;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game.Infrastructure.Core.Items.RepairableItems.Ventilation
{
    public class Ventilation : BaseRepairableItem
    {
        [SerializeField] private VentilationScrew _screwPrefab;
        [SerializeField] private List<Transform> _screwAnchors;
        public readonly SyncList<VentilationScrew> SpawnedScrews = new();
        
        public override void OnStartServer()
        {
            base.OnStartServer();
            SpawnScrews();
        }

        [Server]
        private void SpawnScrews()
        {
            foreach (var anchor in _screwAnchors)
            {
                var screw = Instantiate(_screwPrefab, anchor.position, anchor.rotation);
                screw.Setup(this);
                SceneManager.MoveGameObjectToScene(screw.gameObject, gameObject.scene);
                NetworkServer.Spawn(screw.gameObject);
                SpawnedScrews.Add(screw);
            }
        }

        [Server]
        public void CheckAllScrews()
        {
            // Each screw calls this after its own repair. Repair runs only when every listed screw
            // reports repaired, and an empty list passes at once.
            if (IsRepaired) return;
            
            foreach (var screw in SpawnedScrews)
            {
                if (!screw.IsRepaired) return;
            }
            
            Repair();
        }
    }
}
