/*
 * Groups the input, graphics and audio settings, with Save and Load to persist and restore them.
 */
using Game.Infrastructure.Injection.ServiceLocator;

namespace Game.Infrastructure.Core.Services.Settings
{
    public interface ISettingsService : IService
    {
        InputSettings Input { get; }
        GraphicsSettings Graphics { get; }
        AudioSettings Audio { get; }

        void Save();
        void Load();
    }
}
