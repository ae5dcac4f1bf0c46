// Stand-in for Mirror's NetworkAnimator, NetworkTransformUnreliable, NetworkStartPosition and NetworkRoomManager (Mirror): one process, nothing to send.
using UnityEngine;

namespace Mirror
{
    // Triggers go straight to the Animator (the host is the only view).
    public class NetworkAnimator : NetworkBehaviour
    {
        public Animator animator;

        public void SetTrigger(string triggerName) => animator.SetTrigger(triggerName);
        public void SetTrigger(int hash) => animator.SetTrigger(hash);
    }

    // The transform is already where the server put it.
    public class NetworkTransformUnreliable : NetworkBehaviour { }

    public class NetworkStartPosition : MonoBehaviour
    {
        void Awake() => NetworkManager.RegisterStartPosition(transform);
        void OnDestroy() => NetworkManager.UnRegisterStartPosition(transform);
    }

    public class NetworkRoomManager : NetworkManager { }
}
