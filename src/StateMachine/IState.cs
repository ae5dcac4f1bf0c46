namespace Game.Infrastructure.Core.StateMachine
{
    public interface IState
    {
        void Enter();
        void Tick();

        /// <summary>
        /// Empty by default: states with nothing to undo leave it out.
        /// </summary>
        void Exit() { }
    }
}
