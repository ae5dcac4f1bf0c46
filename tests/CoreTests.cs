/*
 * Checks three infrastructure pieces through the static service locator G and the engine log.
 * Containers register services that G then finds, a state machine switches between states by type,
 * and the LogWarning extension tags messages with the caller's type. Each test builds its own
 * objects and starts from the reset engine that EngineTest provides.
 */
using System;
using Game.Infrastructure.Core.StateMachine;
using Game.Infrastructure.Injection;
using Game.Infrastructure.Injection.ServiceLocator;
using Game.Infrastructure.Utils;
using Xunit;

namespace Game.Tests
{
    public class CoreTests : EngineTest
    {
        private interface ITestService : IService { }

        private class TestService : ITestService { }

        [Fact]
        public void ContainerDisposeRemovesOnlyItsOwnRegistration()
        {
            var first = new Container();
            var second = new Container();
            var old = new TestService();
            var replacement = new TestService();

            first.Register<ITestService>(old);
            second.Register<ITestService>(replacement);
            // Disposing the first container must leave the second container's registration in
            // place. So G still answers with the replacement, even though both containers
            // registered the same interface.
            first.Dispose();

            Assert.Same(replacement, G.Get<ITestService>());
            second.Dispose();
            // With no container left holding the type, G gives null rather than throwing.
            Assert.Null(G.Get<ITestService>());
        }

        [Fact]
        public void ContainerRefusesTheSameTypeTwice()
        {
            var container = new Container();
            container.Register<ITestService>(new TestService());

            Assert.Throws<ArgumentException>(() => container.Register<ITestService>(new TestService()));
            container.Dispose();
        }

        private class Recorder : IState
        {
            public string Trace = "";
            public void Enter() => Trace += "enter ";
            public void Tick() => Trace += "tick ";
            public void Exit() => Trace += "exit ";
        }

        /// <summary>
        /// A separate type is needed because SetState&lt;T&gt; chooses its target by the type
        /// argument. Both states share Recorder's recording.
        /// </summary>
        private class Other : Recorder { }

        [Fact]
        public void StateMachineExitsTheCurrentStateBeforeEnteringTheNext()
        {
            var first = new Recorder();
            var second = new Other();
            var machine = new StateMachine<Recorder>(first);
            machine.AddState(second);

            machine.Tick();
            machine.SetState<Other>();
            machine.Tick();

            // The first state records its enter, one tick and its exit on the switch. The second
            // records its enter and only the later tick, so each tick goes to the current state
            // alone.
            Assert.Equal("enter tick exit ", first.Trace);
            Assert.Equal("enter tick ", second.Trace);
        }

        [Fact]
        public void LogIsPrefixedWithTheCallersType()
        {
            new TestService().LogWarning("careful");

            // EngineTest records each line as the log type, a colon and the text. So the level is
            // read from the front, and the type tag and message from the end.
            Assert.Contains(Log, line => line.StartsWith("Warning:") && line.EndsWith("[TestService] careful"));
        }
    }
}
