/*
 * Collision action that spawns a networked prefab at the first contact point, facing along the
 * contact normal. It spawns only when a prefab is set, the impact is fast enough and the hit
 * object's layer is in the mask. The item state is returned unchanged.
 */
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game.Infrastructure.Core.Interactions.World.Actions.Base
{
    [System.Serializable]
    public class SpawnPrefabOnCollisionAction : ItemCollideAction
    {
        [SerializeField]
        private GameObject _prefab;
        
        [SerializeField] 
        private float _minCollisionVelocity = 3f; 
        
        [SerializeField] 
        private float _offset = 0.01f;
        
        [SerializeField] 
        private LayerMask _layerMask = ~0; 

        public override byte[] OnCollisionEnterHandler(Collision collision, WorldItem item)
        {
            if (_prefab == null || collision.relativeVelocity.magnitude < _minCollisionVelocity) return item.State;
            // Tests the hit object's layer bit against the mask. The default ~0 has every bit set,
            // so every layer passes.
            if ((_layerMask & (1 << collision.gameObject.layer)) == 0) return item.State;

            var contact = collision.GetContact(0);
            
            // The spawn point is pushed out along the normal by _offset (0.01 units by default) so
            // the object sits just off the surface.
            var spawnPosition = contact.point + (contact.normal * _offset);
            var spawnRotation = Quaternion.LookRotation(contact.normal);
            
            var sceneToSpawnIn = collision.gameObject.scene;
            
            GameObject spawnedObject = Object.Instantiate(_prefab, spawnPosition, spawnRotation);
            
            // The object is moved into the hit object's scene before NetworkServer.Spawn, so it is
            // already in that scene when it is spawned.
            SceneManager.MoveGameObjectToScene(spawnedObject, sceneToSpawnIn);
            
            NetworkServer.Spawn(spawnedObject);
            
            return item.State;
        }
    }
}
