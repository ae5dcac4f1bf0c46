/*
 * Drives the main menu, pause panel, settings panel and audio through simulated key presses,
 * button clicks and elapsed time, then checks the scene, cursor, panels and audio sources after
 * each step. The helpers look objects up by name: Find also reaches inactive objects, while Source
 * sees only active audio sources. Press holds a key for one frame and releases it for the next, so
 * each press counts as a down and an up. Most tests begin with HostGame, and the settings tests
 * watch settings.json under DataPath to tell when values were written. Two tests reboot with
 * Engine.Reset and World.Load to check what is read back from disk.
 */
using System.IO;
using System.Linq;
using Example;
using Game.Infrastructure.Core.Player.Minigames;
using Game.Infrastructure.Core.Quota;
using Game.Infrastructure.Core.Services.Audio;
using Game.Infrastructure.Core.Services.Settings;
using Game.Infrastructure.Injection.ServiceLocator;
using Game.Infrastructure.Networks;
using Game.Infrastructure.Steamworks;
using MetaVoiceChat.Input.Mic;
using Mirror;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class MenuTests : EngineTest
    {
        /// <summary>
        /// Searches every Transform, inactive ones included, because panels are looked up while
        /// hidden. First throws if no object has the name, and when names repeat the first match
        /// found wins.
        /// </summary>
        private static GameObject Find(string name) => Object.FindObjectsOfType<Transform>(true).First(t => t.name == name).gameObject;
        private static T Control<T>(string name) where T : Component => Find(name).GetComponent<T>();
        private static ISettingsService Settings => G.Get<ISettingsService>();
        /// <summary>
        /// Unlike Find, this sees only active sources, and it also throws when no source matches.
        /// </summary>
        private static AudioSource Source(string name) => Object.FindObjectsOfType<AudioSource>().First(s => s.name == name);
        /// <summary>
        /// Tests check whether this file exists, or delete it, to tell whether a save happened at a
        /// given step.
        /// </summary>
        private string SettingsFile => Path.Combine(DataPath, "Settings", "settings.json");

        private static void Press(string path)
        {
            // The key stays down for one frame and up for the next, so the game handles both the
            // press and the release before the caller goes on.
            StandIn.Input.Press(path);
            Run(Frame);
            StandIn.Input.Release(path);
            Run(Frame);
        }

        [Fact]
        public void StationAmbientFadesInOnTheTripAndOutOnReturnAtTheEffectsVolume()
        {
            HostGame();
            var manager = (GameNetworkManager)NetworkManager.singleton;
            var ambient = Source("Ambient");

            // Starting the trip begins the looping station ambient. After 0.3 s it is still fading
            // in, below its 0.25 target, and after 3.3 s it has settled at 0.5 × 0.5.
            manager.StartGame().Forget();
            Run(0.3f);
            Assert.Equal("StationAmbient", ambient.clip.name);
            Assert.True(ambient.isPlaying && ambient.loop);
            Assert.InRange(ambient.volume, 0.01f, 0.24f);
            Run(3f);
            Assert.Equal(0.5f * 0.5f, ambient.volume, 3);

            // The ambient follows the effects volume at once, with no frame run. Raising the
            // effects volume from 0.5 to 1 doubles the level from 0.25 to 0.5.
            Settings.Audio.SfxVolume.Value = 1f;
            Assert.Equal(0.5f, ambient.volume, 3);

            // Stopping the game fades the ambient out, and five seconds are enough for it to stop
            // playing.
            manager.StopGame().Forget();
            Run(5f);
            Assert.False(ambient.isPlaying);

            // Back in the main menu its bootstrap fades the ambient out and plays the menu music again.
            manager.StartGame().Forget();
            // The second trip gets 3 s to start before the host leaves the lobby. Leaving takes
            // the session back to the main menu.
            Run(3f);
            G.Get<ILobby>().LeaveLobby();
            Run(3f);
            Assert.False(ambient.isPlaying);
            Assert.Same(World.MainMenuMusic, Source("Music").clip);
            Assert.True(Source("Music").isPlaying);
        }

        [Fact]
        public void SoundEffectsPlayAtTheEffectsVolumeAndTheMinigamesCancelledTokenStopsItsSound()
        {
            HostGame();
            var audio = G.Get<IAudioService>();
            var minigame = NetworkClient.localPlayer.GetComponent<PlayerScrewMinigame>();
            var clip = Media.Clip("Use", 10f);

            // The play record shows the default effects level, 0.5 × 0.5 as for the ambient, and
            // the source is placed at the position passed in.
            audio.PlaySfx(clip, Vector3.one, 2f, minigame.RefreshAudioToken());
            var play = Media.AudioPlays.Last();
            Assert.Equal(0.5f * 0.5f, play.Volume, 3);
            Assert.Equal(Vector3.one, play.Source.transform.position);
            // The 10 s clip is still playing after 0.5 s, so it is StopAudio that ends it.
            // StopAudio cancels the token, and the source falls silent within two frames.
            Run(0.5f);
            Assert.True(play.Source.isPlaying);
            minigame.StopAudio();
            Run(Frame * 2);
            Assert.False(play.Source.isPlaying);

            // A token already cancelled plays nothing.
            var token = minigame.RefreshAudioToken();
            minigame.StopAudio();
            // The count is taken before the call, so any new play record would show up as a
            // difference.
            int plays = Media.AudioPlays.Count;
            audio.PlaySfx(clip, Vector3.zero, 1f, token);
            Assert.Equal(plays, Media.AudioPlays.Count);
        }

        [Fact]
        public void EscapePausesAndContinueOrBackResumesGameplay()
        {
            HostGame();
            var panel = Find("PausePanel");

            // Escape opens the pause panel and shows the cursor. Continue closes the panel and
            // hides the cursor again.
            Press("<Keyboard>/escape");
            Assert.True(panel.activeSelf);
            Assert.True(Cursor.visible);

            Assert.True(Media.Click("ContinueButton"));
            Assert.False(panel.activeSelf);
            Assert.False(Cursor.visible);

            // A second escape acts as back: it closes the panel and locks the cursor.
            Press("<Keyboard>/escape");
            Assert.True(panel.activeSelf);
            Press("<Keyboard>/escape");
            Assert.False(panel.activeSelf);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

            // Back with the settings open closes and saves them too; hidden, they no longer answer.
            Press("<Keyboard>/escape");
            Media.Click("SettingsButton");
            Press("<Keyboard>/escape");
            Assert.False(Find("SettingsPanel").activeSelf || panel.activeSelf);
            Assert.True(File.Exists(SettingsFile));
            // With the file removed, any later save would show up again. The two escapes below
            // only open and close the pause panel.
            File.Delete(SettingsFile);
            Press("<Keyboard>/escape");
            Press("<Keyboard>/escape");
            Assert.False(File.Exists(SettingsFile));
        }

        [Fact]
        public void PauseSettingsApplyAtOnceAndAreSavedOnCloseAndReadAtBoot()
        {
            // The extra device is registered before hosting, so the dropdown is built with it
            // listed after the default microphone.
            Media.MicrophoneDevices.Add("USB Mic");
            HostGame();
            Press("<Keyboard>/escape");
            Media.Click("SettingsButton");
            Assert.True(Find("SettingsPanel").activeSelf);
            Assert.Equal(new[] { Media.DefaultMicrophone, "USB Mic" },
                Control<TMP_Dropdown>("InputDeviceDropdown").options.Select(o => o.text));
            // Master volume starts at 0.5, the factor in the music level checked below.
            Assert.Equal(0.5f, Control<Slider>("MasterVolumeSlider").value);

            // Each control is set directly. The checks that follow show that every change reaches
            // the camera, microphone and settings at once, while the panel is still open and
            // before anything is written to disk.
            Control<Slider>("FovSlider").value = 90f;
            Control<Slider>("SensitivitySlider").value = 20f;
            Control<Slider>("MusicVolumeSlider").value = 1f;
            Control<Slider>("InputVolumeSlider").value = 1.5f;
            Control<TMP_Dropdown>("InputDeviceDropdown").value = 1;
            Media.Click("PushToTalkToggle");

            var player = NetworkClient.localPlayer;
            Assert.Equal(90f, player.GetComponentInChildren<Camera>().fieldOfView);
            Assert.Equal("USB Mic", player.GetComponentInChildren<VcMicAudioInput>().SelectedDevice);
            Assert.True(Settings.Audio.PushToTalk.Value);
            Assert.Equal((20f, 1.5f), (Settings.Input.Sensitivity.Value, Settings.Audio.InputVolume.Value));
            // Music volume 1 times master volume 0.5 gives 0.5.
            Assert.Equal(0.5f, Source("Music").volume, 3);
            Assert.False(File.Exists(SettingsFile));

            Media.Click("SettingsCloseButton");
            Assert.False(Find("SettingsPanel").activeSelf);
            Assert.True(File.Exists(SettingsFile));

            // Reset followed by Load acts as a fresh boot, so the values checked below come from
            // the file written when the panel closed.
            Engine.Reset();
            World.Load();
            Run(1f);
            Assert.Equal(90f, Settings.Graphics.FOV.Value);
            Assert.Equal(1f, Settings.Audio.MusicVolume.Value);
            Assert.True(Settings.Audio.PushToTalk.Value);
            // The most recent audio play is at 0.5, which matches master 0.5 times the restored
            // music volume 1.
            Assert.Equal(0.5f, Media.AudioPlays.Last().Volume, 3);

            // The saved USB Mic is unplugged now: the player records from the default device.
            HostFromMenu();
            Assert.Null(NetworkClient.localPlayer.GetComponentInChildren<VcMicAudioInput>().SelectedDevice);
            // Falling back to the default device must not log an error or an exception.
            Assert.DoesNotContain(Log, l => l.StartsWith("Exception") || l.StartsWith("Error"));
        }

        [Fact]
        public void SettingsAreSavedOnQuit()
        {
            World.Load();
            Run(1f);
            // Only master volume changes, and no panel is closed, so Quit alone has to write the
            // file.
            Settings.Audio.MasterVolume.Value = 0.9f;
            Engine.Quit();
            Assert.True(File.Exists(SettingsFile));

            Engine.Reset();
            World.Load();
            Run(1f);
            Assert.Equal(0.9f, Settings.Audio.MasterVolume.Value);
            // An unchanged value keeps its default.
            Assert.Equal(0.25f, Settings.Audio.MusicVolume.Value);
        }

        [Fact]
        public void PauseLeaveReturnsToTheMainMenu()
        {
            HostGame();
            Press("<Keyboard>/escape");
            // Leave is clicked from the pause panel, and one second covers the scene change.
            Media.Click("LeaveButton");
            Run(1f);

            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.False(NetworkServer.active);
            // No Steam lobby is left open after leaving.
            Assert.Empty(Steam.Lobbies);
            Assert.True(Cursor.visible);
            // The host's stop was announced before its objects went: the unlocks were saved.
            Assert.True(File.Exists(Path.Combine(DataPath, "Saves", "ship_unlocks_save.json")));

            // The network manager stayed: a second host from the same run reaches the lobby again.
            Assert.True(Media.Click("HostButton"));
            Run(1f);
            Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
            Assert.NotNull(NetworkClient.localPlayer);
        }

        [Fact]
        public void ALostRunShowsTheLosePanelWhoseButtonReturnsToTheMainMenu()
        {
            HostGame();
            var quota = Object.FindObjectOfType<QuotaService>();
            // Three passed days end the run in a loss. The panel is still hidden after 1 s and
            // shown by 5 s, so it appears after a delay.
            for (int i = 0; i < 3; i++) quota.PassDay();
            Run(1f);
            Assert.False(Find("LosePanelPanel").activeSelf);
            Run(4f);

            Assert.True(Find("LosePanelPanel").activeSelf);
            // The cursor is shown so the lose panel's button can be clicked.
            Assert.True(Cursor.visible);
            Media.Click("LoseLeaveButton");
            Run(1f);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void TheLightDirectionShaderGlobalFollowsTheSunsTurn()
        {
            HostGame();
            var sun = Find("Directional Light").transform;
            // The shader global holds the negated forward of the sun, the direction towards the
            // light. It is refreshed on the frame after the sun turns.
            Assert.Equal((Vector4)(-sun.forward), Media.GlobalVector("_LightDirectionVec"));
            // A 90° pitch points the sun straight down, so the stored vector points up and its y
            // is close to 1.
            sun.rotation = Quaternion.Euler(90f, 0f, 0f);
            Run(Frame);
            Assert.Equal((Vector4)(-sun.forward), Media.GlobalVector("_LightDirectionVec"));
            Assert.True(Media.GlobalVector("_LightDirectionVec").y > 0.99f);
        }
    }
}
