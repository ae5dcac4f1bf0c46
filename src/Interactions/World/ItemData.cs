/*
 * Asset that defines one item type. It holds the item's id, icons, first- and third-person visual
 * prefabs, use settings, world prefab, animator overrides and audio config. The action lists are
 * serialized by reference, so each entry can be a different subclass with its own fields.
 * WorldItem runs InteractActions when the item is picked up, runs CollideActions on server
 * collisions, and uses InitialState as the starting state of a spawned item that was not given one
 * through Initialize.
 */
using System.Collections.Generic;
using Game.Infrastructure.Core.Interactions.World.Actions;
using Game.Infrastructure.Core.Interactions.World.Actions.Base;
using Game.Infrastructure.Utils;
using UnityEngine;

namespace Game.Infrastructure.Core.Interactions.World
{
    [CreateAssetMenu(menuName = "Configs/Items/ItemData", fileName = "ItemData")]
    public class ItemData : ScriptableObject
    {
        [SerializeField] private int _id;
        public int Id => _id;

        [field: SerializeField] public bool PlayHandUseAnimation { get; private set; }
        [field: SerializeField] public Sprite Icon { get; private set; }
        [field: SerializeField] public Sprite RepairableIcon { get; private set; }

        [field: SerializeField] public ItemVisuals FppPrefab { get; private set; }
        [field: SerializeField] public ItemVisuals TppPrefab { get; private set; }
        [field: SerializeField] public bool RequiresTarget { get; private set; }
        [field: SerializeField] public float UseHoldTime { get; private set; }
        [field: SerializeField] public string UseHint { get; private set; }

        [field: SerializeField] public WorldItem WorldItemPrefab { get; private set; }

        [field: SerializeField] public AnimatorOverrideController FppAnimatorController { get; private set; }
        [field: SerializeField] public AnimatorOverrideController TppAnimatorController { get; private set; }

        [field: SerializeField] public ItemAudioConfig AudioConfig { get; private set; }

        private void OnValidate()
        {
            // The id is the hash of the asset name, recomputed whenever the asset is validated in
            // the editor. Renaming the asset changes the id, so stored ids based on the old name
            // stop matching. Two names that hash alike share an Id, and ItemsDatabase keeps only
            // the first.
            if (!string.IsNullOrEmpty(name))
                _id = Animator.StringToHash(name);
        }

        [SerializeReference] [SubclassSelector]
        public List<ItemUseAction> UseActions = new();

        [SerializeReference] [SubclassSelector]
        public List<ItemCollideAction> CollideActions = new();

        [SerializeReference] [SubclassSelector]
        public List<ItemInteractAction> InteractActions = new();

        [SerializeReference] [SubclassSelector]
        public List<ItemUseAction> AltUseActions = new();

        [SerializeReference] [SubclassSelector]
        public ItemStateData InitialState;
    }
}
