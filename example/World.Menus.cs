/*
 * Builds the Game scene's pause, settings, lose and network-message UI under one canvas, filling
 * each view's private fields by name. The settings view is built first because the pause view
 * holds it, and the lose panel is kept in a static field for the player HUD. Panel makes hidden
 * containers and Slider makes range-limited sliders.
 */
using Game.Infrastructure.Core.UI.MessageHandler;
using Game.Infrastructure.Core.UI.Pause;
using Game.Infrastructure.Core.UI.Player;
using Game.Infrastructure.Core.UI.Settings;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    // The Game scene's menus: pause, settings, lose panel and the network message panel.
    public static partial class World
    {
        /// <summary>The Game scene's lose panel, built before AddPlayerUiToGame: the PlayerHUD's _losePanel.</summary>
        public static LosePanel LosePanel;

        static partial void BuildGameMenus()
        {
            var canvas = Canvas("MenusCanvas");

            var settings = UI("SettingsView", canvas).AddComponent<SettingsView>();
            var panel = Panel("SettingsPanel", settings.transform);
            Assets.Set(settings, "_panel", panel);
            Assets.Set(settings, "_closeButton", Btn("SettingsCloseButton", panel.transform));
            // Sensitivity runs from 0.1 to 50, mouse acceleration from 0 to 5 and field of view
            // from 50 to 110; input volume below runs from 0 to 2.
            Assets.Set(settings, "_sensitivitySlider", Slider("SensitivitySlider", panel, 0.1f, 50f));
            Assets.Set(settings, "_mouseAccelerationSlider", Slider("MouseAccelerationSlider", panel, 0f, 5f));
            Assets.Set(settings, "_fovSlider", Slider("FovSlider", panel, 50f, 110f));
            Assets.Set(settings, "_monitorDropdown", UI("MonitorDropdown", panel.transform).AddComponent<TMP_Dropdown>());
            Assets.Set(settings, "_inputDeviceDropdown", UI("InputDeviceDropdown", panel.transform).AddComponent<TMP_Dropdown>());
            Assets.Set(settings, "_pushToTalkToggle", UI("PushToTalkToggle", panel.transform).AddComponent<Toggle>());
            Assets.Set(settings, "_inputVolumeSlider", Slider("InputVolumeSlider", panel, 0f, 2f));
            foreach (var volume in new[] { "Master", "Music", "Sfx", "VoiceChat" })
                Assets.Set(settings, $"_{char.ToLower(volume[0])}{volume.Substring(1)}VolumeSlider", Slider(volume + "VolumeSlider", panel, 0f, 1f));

            var pause = UI("PauseView", canvas).AddComponent<PauseView>();
            var pausePanel = Panel("PausePanel", pause.transform);
            Assets.Set(pause, "_pausePanel", pausePanel);
            // Needs the settings view built above.
            Assets.Set(pause, "_settingsView", settings);
            Assets.Set(pause, "_continueButton", Btn("ContinueButton", pausePanel.transform));
            Assets.Set(pause, "_settingsButton", Btn("SettingsButton", pausePanel.transform));
            Assets.Set(pause, "_leaveButton", Btn("LeaveButton", pausePanel.transform));

            LosePanel = UI("LosePanel", canvas).AddComponent<LosePanel>();
            // The inner panel, named LosePanelPanel, starts hidden.
            var losePanel = Panel("LosePanelPanel", LosePanel.transform);
            Assets.Set(LosePanel, "_panel", losePanel);
            Assets.Set(LosePanel, "_leaveButton", Btn("LoseLeaveButton", losePanel.transform));

            var messages = UI("NetworkMessageHandler", canvas).AddComponent<NetworkMessageHandler>();
            // Made with UI, not Panel, so this message panel is not deactivated here.
            var messagePanel = UI("MessagePanel", messages.transform);
            Assets.Set(messages, "_panel", messagePanel.transform);
            Assets.Set(messages, "_messageText", Text("MessageText", messagePanel.transform));
            Assets.Set(messages, "_applyButton", Btn("ApplyButton", messagePanel.transform));
        }

        static GameObject Panel(string name, Transform parent)
        {
            var panel = UI(name, parent);
            // Every panel made here starts inactive.
            panel.SetActive(false);
            return panel;
        }

        static Slider Slider(string name, GameObject panel, float min, float max)
        {
            var slider = UI(name, panel.transform).AddComponent<Slider>();
            // Only the range is set here.
            slider.minValue = min;
            slider.maxValue = max;
            return slider;
        }
    }
}
