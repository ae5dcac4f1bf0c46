using System;
using System.Collections.Generic;

namespace Game.Infrastructure.Core.StateMachine
{
    /// <summary>
    /// States are kept one per concrete type and switched to by type.
    /// </summary>
    public class StateMachine<T> where T : IState
    {
        private readonly Dictionary<Type, T> _states = new();
        private T _currentState;

        /// <summary>
        /// The initial state is added and entered at once.
        /// </summary>
        public StateMachine(T initialState)
        {
            _states.Add(initialState.GetType(), initialState);
            _currentState = initialState;
            _currentState.Enter();
        }

        public void AddState<TState>(TState state) where TState : T
        {
            _states.Add(state.GetType(), state);
        }

        public TState GetState<TState>() where TState : T
        {
            return (TState)_states[typeof(TState)];
        }

        public void SetState<TState>() where TState : T
        {
            _currentState.Exit();
            _currentState = _states[typeof(TState)];
            _currentState.Enter();
        }

        public void Tick()
        {
            _currentState.Tick();
        }
    }
}
