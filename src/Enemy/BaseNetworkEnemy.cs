/*
 * Base for server-driven enemies. When the server starts the object, the subclass builds its state
 * machine in AddStates and then wires its transitions in Subscribe. After that, the server ticks
 * the machine every frame.
 */
using Game.Infrastructure.Core.StateMachine;
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Enemy
{
    public abstract class BaseNetworkEnemy : NetworkBehaviour
    {
        public Animator Animator => _animator;
        [SerializeField] protected Animator _animator;
        
        public NetworkAnimator NetworkAnimator => _networkAnimator;
        [SerializeField] protected NetworkAnimator _networkAnimator;
        
        protected StateMachine<IState> _stateMachine;
        
        public override void OnStartServer()
        {
            // AddStates must run first, because Subscribe reads the states back out of
            // _stateMachine.
            AddStates();
            Subscribe();
        }

        [ServerCallback]
        protected virtual void Update()
        {
            // The null-conditional keeps Update harmless on a server where AddStates left no
            // machine assigned.
            _stateMachine?.Tick();
        }
        
        protected abstract void AddStates();
        protected abstract void Subscribe();
    }
}
