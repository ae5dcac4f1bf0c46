/*
 * A networked crawler that sits on a player after latching on. On the server it drains the
 * victim's PlayerCharge each frame, and it is destroyed when that charge runs out or when a player
 * interacts with it. Clients parent it to the victim's attach point and play the eating sound, and
 * the owning client sees a first-person jumpscare on its camera instead of the third-person model.
 * The Victim SyncVar drives attachment and mouth covering through its hook. After _attachedTime
 * seconds the server looks for a nearby surface, spawns a free CrawlerEnemy there that starts by
 * jumping off, and destroys this object; if no surface is found it is only destroyed.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Game.Infrastructure.Core.Interactions;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Player.Charge;
using Game.Infrastructure.Core.Player.Movement;
using Game.Infrastructure.Core.Player.Voice;
using Game.Infrastructure.Core.StateMachine;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game.Infrastructure.Core.Enemy.CrawlerEnemy
{
    [RequireComponent(typeof(NetworkIdentity))]
    public class AttachedCrawlerEnemy : NetworkBehaviour, IInteractable
    {
        [Header("Visuals")]
        [SerializeField] private GameObject _firstPersonAttackPrefab;
        [SerializeField] private GameObject _thirdPrefab;
        [SerializeField] private Collider _thirdCollider;

        [SerializeField] private GameObject _crawlerEnemyPrefab;
        [SerializeField] private LayerMask _surfaceLayer;

        [SerializeField] private AudioSource _eatingAudioSource;
        /// <summary>
        /// Exposed through HoldTime for the interaction system; nothing in this class reads it.
        /// </summary>
        [SerializeField] private float _holdTime = 3;

        [SerializeField] private string _name = "slider";

        [Header("Detach Settings")]
        [SerializeField] private float _attachedTime = 5f;
        /// <summary>
        /// Passed to the spawned CrawlerEnemy as its initial attack cooldown, during which its idle
        /// and move states ignore targets.
        /// </summary>
        [SerializeField] private float _cooldownAfterDetach = 3f;
        /// <summary>
        /// Length of every surface raycast made while detaching.
        /// </summary>
        [SerializeField] private float _maxDistanceJumpOff = 10f;
        /// <summary>
        /// Charge drained from the victim per second.
        /// </summary>
        [SerializeField] private float _damage;

        /// <summary>
        /// OnStartClient attaches from whatever value is present, and the hook repeats the
        /// attachment when the value changes.
        /// </summary>
        [SyncVar(hook = nameof(OnVictimChanged))]
        public NetworkIdentity Victim;

        private GameObject _spawnedJumpscare;
        private Camera _mainCamera;
        /// <summary>
        /// Null here makes the server Update destroy the crawler, whether the victim had no
        /// PlayerCharge or that component was destroyed.
        /// </summary>
        private PlayerCharge _currentPlayerCharge;

        public GameObject GameObject => gameObject;
        public float HoldTime => _holdTime;

        [ServerCallback]
        private void Update()
        {
            if (!NetworkServer.active)
                return;

            // Unity's null check also treats a destroyed component as null, so a victim that
            // leaves removes the crawler.
            if (_currentPlayerCharge == null || _currentPlayerCharge.IsDead)
            {
                ServerDie();
                return;
            }

            // Example: with _damage 2 at 60 fps each frame removes about 0.033, which is 2 per
            // second; the check below lets the crawler die in the same frame the charge runs out.
            _currentPlayerCharge.DecreaseCharge(_damage * Time.deltaTime);

            if (_currentPlayerCharge.IsDead)
            {
                ServerDie();
            }
        }

        [Server]
        public void Interact(SteamPlayer player)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Game.Infrastructure.Core.Enemy.CrawlerEnemy.AttachedCrawlerEnemy::Interact(Game.Infrastructure.Core.Player.SteamPlayer)' called when server was not active");
                return;
            }

            ServerDie();
        }

        public string GetHint()
        {
            return $"Remove the {_name}";
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            // The hook does not run on a dedicated server for the spawn value, so the victim's
            // charge is taken here too.
            if (Victim != null)
                Victim.TryGetComponent(out _currentPlayerCharge);
            // The destroy-bound token cancels the timer, so a crawler removed early by Interact or
            // by an emptied charge never detaches.
            DetachAfterDelayAsync(this.GetCancellationTokenOnDestroy()).Forget();
        }

        public override void OnStartClient()
        {
            base.OnStartClient();

            // Ownership goes to the victim's connection, as set in
            // CrawlerEnemy.ExecuteAttackAndDestroy, so only the victim gets the jumpscare and has
            // the third-person model and collider hidden.
            if (isOwned)
            {
                SpawnLocalJumpscare();
                HideThirdPersonVisuals();
            }

            // Runs on every client, covering the Victim value received with the spawn.
            AttachToVictim();

            if (_eatingAudioSource != null)
            {
                _eatingAudioSource.Play();
            }
        }

        public override void OnStopClient()
        {
            base.OnStopClient();

            if (isOwned && _spawnedJumpscare != null)
            {
                Destroy(_spawnedJumpscare);
            }

            if (_eatingAudioSource != null)
            {
                _eatingAudioSource.Stop();
            }

            // Uncovers the victim's mouth, undoing the covering applied by the Victim hook.
            ChangeVoiceOnPlayer(false);
        }

        /// <summary>
        /// Puts the prefab at the main camera's origin as its child so it follows the local view;
        /// skipped when there is no local player yet, and the camera is looked up once and cached.
        /// </summary>
        private void SpawnLocalJumpscare()
        {
            if (NetworkClient.localPlayer == null)
                return;

            if (_mainCamera == null)
            {
                _mainCamera = Camera.main;
            }

            _spawnedJumpscare = Instantiate(_firstPersonAttackPrefab, _mainCamera.transform);
            _spawnedJumpscare.transform.localPosition = Vector3.zero;
            _spawnedJumpscare.transform.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// Ignores a change to null. A non-null victim gets the crawler reattached, has its mouth
        /// covered and becomes the source of the charge that the server Update drains.
        /// </summary>
        private void OnVictimChanged(NetworkIdentity oldVictim, NetworkIdentity newVictim)
        {
            if (Victim == null)
                return;

            AttachToVictim();
            ChangeVoiceOnPlayer(true);
            if (Victim.TryGetComponent(out PlayerCharge playerCharge))
            {
                _currentPlayerCharge = playerCharge;
            }
        }

        /// <summary>
        /// Prefers PlayerMovement.AttachPoint and falls back to the victim's root; the zeroed local
        /// pose snaps the crawler exactly onto that transform.
        /// </summary>
        private void AttachToVictim()
        {
            if (Victim == null)
                return;

            Transform t = Victim.transform;

            if (Victim.TryGetComponent(out PlayerMovement playerMovement) &&
                playerMovement.AttachPoint != null)
            {
                t = playerMovement.AttachPoint;
            }

            transform.SetParent(t);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
        }

        private void ChangeVoiceOnPlayer(bool value)
        {
            if (Victim == null)
                return;

            if (!Victim.TryGetComponent(out PlayerVoiceController voiceController))
                return;

            voiceController.SetMouthCovered(value);
        }

        /// <summary>
        /// SuppressCancellationThrow turns cancellation into a true flag, so a destroyed object
        /// ends the wait quietly instead of throwing.
        /// </summary>
        private async UniTaskVoid DetachAfterDelayAsync(CancellationToken token)
        {
            bool isCanceled = await UniTask.Delay(System.TimeSpan.FromSeconds(_attachedTime),
                cancellationToken: token).SuppressCancellationThrow();

            if (isCanceled)
                return;

            ServerDetachAndCrawl();
        }

        private void HideThirdPersonVisuals()
        {
            _thirdPrefab.SetActive(false);
            _thirdCollider.enabled = false;
        }

        [Server]
        private void ServerDie()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Game.Infrastructure.Core.Enemy.CrawlerEnemy.AttachedCrawlerEnemy::ServerDie()' called when server was not active");
                return;
            }

            NetworkServer.Destroy(gameObject);
        }

        [Server]
        private void ServerDetachAndCrawl()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Game.Infrastructure.Core.Enemy.CrawlerEnemy.AttachedCrawlerEnemy::ServerDetachAndCrawl()' called when server was not active");
                return;
            }

            // A backward hit is used outright. Only when it misses are right, left, world up and
            // forward tried, keeping the nearest hit. Example: right hits at 4 and up hits at 2.5,
            // so up's point and normal are used.
            Vector3 origin = transform.position;
            Vector3 backwardDir = -transform.forward;
            bool foundSurface = false;
            Vector3 bestPoint = Vector3.zero;
            Vector3 bestNormal = Vector3.up;

            // Rays use this object's own scene physics, the same scene the new crawler is moved
            // into.
            PhysicsScene physicsScene = gameObject.scene.GetPhysicsScene();

            if (physicsScene.Raycast(origin, backwardDir, out RaycastHit hit, _maxDistanceJumpOff, _surfaceLayer))
            {
                bestPoint = hit.point;
                bestNormal = hit.normal;
                foundSurface = true;
            }
            else
            {
                Vector3[] directions = { transform.right, -transform.right, Vector3.up, transform.forward };
                float minDistance = float.MaxValue;

                foreach (Vector3 dir in directions)
                {
                    if (physicsScene.Raycast(origin, dir, out hit, _maxDistanceJumpOff, _surfaceLayer))
                    {
                        if (hit.distance < minDistance)
                        {
                            minDistance = hit.distance;
                            bestPoint = hit.point;
                            bestNormal = hit.normal;
                            foundSurface = true;
                        }
                    }
                }
            }

            // With no hit within _maxDistanceJumpOff the crawler is removed and nothing respawns.
            if (foundSurface)
            {
                GameObject newCrawlerObj = Instantiate(_crawlerEnemyPrefab, origin, transform.rotation);
                // Instantiate places the object in the active scene, so it is moved into this
                // crawler's scene to share its physics.
                SceneManager.MoveGameObjectToScene(newCrawlerObj, gameObject.scene);

                if (newCrawlerObj.TryGetComponent(out CrawlerEnemy enemy))
                {
                    // Gives the new crawler the landing data and cooldown that AddStates uses to
                    // start it in CrawlerJumpOffState.
                    enemy.InitializeJumpOff(bestPoint, bestNormal, _cooldownAfterDetach);
                }

                NetworkServer.Spawn(newCrawlerObj);
            }

            // This runs in both outcomes, so the attached crawler always goes away.
            NetworkServer.Destroy(gameObject);
        }
    }
}
