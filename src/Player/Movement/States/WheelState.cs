namespace Game.Infrastructure.Core.Player.Movement.States
{
    /// <summary>
    /// Driving: the player stays where it is. No state switches to it.
    /// </summary>
    public class WheelState : PlayerMovementState
    {
        public override PlayerMovementState Tick(PlayerMovementContext context, float deltaTime) => this;
    }
}
