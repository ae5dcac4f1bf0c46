/*
 * Builds the networked player prefab and the player's HUD. BuildPlayerPrefab creates the child
 * objects first (camera, anchors, hands, audio holders), then adds components and wires them to
 * each other by private field. As a result, the camera, movement, inventory, interaction,
 * animation, audio and voice components share the same SteamPlayer, camera and audio sources.
 * AddPlayerUiToGame runs after the item assets exist: it fills the prefab's item-database fields
 * and builds the HUD, which needs LosePanel from BuildGameMenus.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Player.Animations;
using Game.Infrastructure.Core.Player.Audio;
using Game.Infrastructure.Core.Player.Camera;
using Game.Infrastructure.Core.Player.Charge;
using Game.Infrastructure.Core.Player.Interactions;
using Game.Infrastructure.Core.Player.Inventory;
using Game.Infrastructure.Core.Player.Minigames;
using Game.Infrastructure.Core.Player.Movement;
using Game.Infrastructure.Core.Player.Voice;
using Game.Infrastructure.Core.UI.Player;
using MetaVoiceChat.Input.Mic;
using MetaVoiceChat.Output;
using Mirror;
using StandIn;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    // The game player prefab (World.PlayerPrefab) and the player's HUD in the Game scene.
    public static partial class World
    {
        static partial void BuildPlayerPrefab()
        {
            var root = Assets.Prefab("GamePlayer");
            // The enemies find players on the Player layer.
            root.layer = PlayerLayer;
            // The camera sits at eye height 1.6, tagged MainCamera, the tag Unity's Camera.main
            // looks up.
            var camera = Child(root, "PlayerCamera", new Vector3(0f, 1.6f, 0f));
            camera.tag = "MainCamera";
            // Placed under the camera, so the first-person item anchor and the throw point follow
            // the view.
            var fppAnchor = Child(camera, "FppAnchor", new Vector3(0.3f, -0.3f, 0.5f));
            var throwPoint = Child(camera, "ThrowPoint", new Vector3(0f, 0f, 0.6f));
            var model = Child(root, "Model", Vector3.zero);
            var jaw = Child(model, "Jaw", new Vector3(0f, 1.5f, 0.1f));
            var hands = Child(root, "Hands", new Vector3(0f, 1.3f, 0.3f));
            var itemAnchor = Child(hands, "ItemAnchor", new Vector3(0f, 0f, 0.2f));
            var attachPoint = Child(root, "AttachPoint", new Vector3(0f, 1.6f, 0.1f));
            // Six named holders. Each key doubles as the object's name, which the Effects2D check
            // below relies on.
            var sources = new[] { "LeftFoot", "RightFoot", "SuitNoise", "Effects", "Effects2D", "Voice" }
                .ToDictionary(n => n, n => Child(root, n, Vector3.zero));

            root.AddComponent<NetworkIdentity>();
            root.AddComponent<NetworkTransformUnreliable>();
            var controller = root.AddComponent<CharacterController>();
            // Center 1 and height 2 make the capsule span from the root at 0 up to 2, with radius
            // 0.4.
            controller.center = new Vector3(0f, 1f, 0f);
            controller.radius = 0.4f;
            controller.height = 2f;
            // One SteamPlayer is shared by the camera, movement and audio components.
            var steamPlayer = root.AddComponent<SteamPlayer>();
            root.AddComponent<PlayerCharge>();

            var cameraComponent = camera.AddComponent<Camera>();
            var playerCamera = camera.AddComponent<PlayerCamera>();
            Assets.Set(playerCamera, "_camera", cameraComponent);
            Assets.Set(playerCamera, "_body", root.transform);
            Assets.Set(playerCamera, "_steamPlayer", steamPlayer);

            var movement = root.AddComponent<PlayerMovement>();
            Assets.Set(movement, "_characterController", controller);
            Assets.Set(movement, "_cameraTransform", camera.transform);
            Assets.Set(movement, "_steamPlayer", steamPlayer);
            Assets.Set(movement, "AttachPoint", attachPoint.transform);

            Assets.Set(root.AddComponent<PlayerSetup>(), "_playerCameraObject", camera);

            // ---- inventory and interaction parts (the items developer may adjust this block) ----
            var inventory = root.AddComponent<PlayerInventory>();
            var inventoryView = root.AddComponent<PlayerInventoryView>();
            var fppAnimator = fppAnchor.AddComponent<Animator>();
            fppAnimator.runtimeAnimatorController = Media.Controller("FppHandsDefault");
            Assets.Set(inventoryView, "_throwPoint", throwPoint.transform);
            // Throw force runs from 1 to 10, with _fullChargeTime 1.
            Assets.Set(inventoryView, "_minThrowForce", 1f);
            Assets.Set(inventoryView, "_maxThrowForce", 10f);
            Assets.Set(inventoryView, "_fullChargeTime", 1f);
            Assets.Set(inventoryView, "_fppAnchor", fppAnchor.transform);
            Assets.Set(inventoryView, "_fppAnimator", fppAnimator);
            // The controller assigned above is also kept as the default.
            Assets.Set(inventoryView, "_defaultFppAnimatorController", fppAnimator.runtimeAnimatorController);
            var interactions = root.AddComponent<PlayerInteractions>();
            Assets.Set(interactions, "_playerCamera", camera.transform);
            Assets.Set(interactions, "_interactRange", 3f);
            // ~0 sets every bit, so the mask covers all layers; the use mask below is set the same
            // way.
            Assets.Set(interactions, "_interactMask", (LayerMask)~0);
            var minigame = root.AddComponent<PlayerScrewMinigame>();
            Assets.Set(minigame, "_radius", 100f);
            Assets.Set(minigame, "_playerCamera", playerCamera);
            var itemUsage = root.AddComponent<PlayerItemUsage>();
            Assets.Set(itemUsage, "_playerCamera", camera.transform);
            Assets.Set(itemUsage, "_useMask", (LayerMask)~0);
            Assets.Set(itemUsage, "_useRange", 3f);
            Assets.Set(itemUsage, "_playerInteractions", interactions);
            // ---- end of the inventory and interaction parts ----

            // The body animator (movement, emotions) and the hands' third-person item animator.
            var animator = model.AddComponent<Animator>();
            animator.runtimeAnimatorController = Media.Controller("PlayerBody");
            var playerAnimator = root.AddComponent<PlayerAnimator>();
            // The root's NetworkAnimator is fetched and pointed at the body animator.
            // PlayerAnimator and PlayerEmotionsAnimator use that same animator, and emotions drive
            // layer 1.
            var networkAnimator = root.GetComponent<NetworkAnimator>();
            networkAnimator.animator = animator;
            Assets.Set(playerAnimator, "_playerMovement", movement);
            Assets.Set(playerAnimator, "_playerInteractions", interactions);
            Assets.Set(playerAnimator, "_animator", animator);
            Assets.Set(playerAnimator, "_networkAnimator", networkAnimator);
            var emotions = root.AddComponent<PlayerEmotionsAnimator>();
            Assets.Set(emotions, "_animator", animator);
            Assets.Set(emotions, "_emotionLayerIndex", 1);

            var visualHands = hands.AddComponent<PlayerVisualHands>();
            // Both target and head are the camera.
            Assets.Set(visualHands, "_targetTransform", camera.transform);
            Assets.Set(visualHands, "_headTransform", camera.transform);
            var handsAnimator = hands.AddComponent<Animator>();
            handsAnimator.runtimeAnimatorController = Media.Controller("TppHandsDefault");
            var handsView = root.AddComponent<PlayerVisualHandsView>();
            Assets.Set(handsView, "_animator", handsAnimator);
            // Keeps the default controller the same way as the first-person animator.
            Assets.Set(handsView, "_defaultAnimatorController", handsAnimator.runtimeAnimatorController);
            Assets.Set(handsView, "_itemAnchor", itemAnchor.transform);
            Assets.Set(handsView, "_playerVisualHands", visualHands);
            Assets.Set(handsView, "_playerItemUsage", itemUsage);

            var audio = sources.ToDictionary(s => s.Key, s => s.Value.AddComponent<AudioSource>());
            // spatialBlend 0 is fully 2D and 1 fully 3D, so only Effects2D plays flat and the
            // other five are positional.
            foreach (var source in audio.Values) source.spatialBlend = source.name == "Effects2D" ? 0f : 1f;
            var playerAudio = root.AddComponent<PlayerAudio>();
            Assets.Set(playerAudio, "_audioSourceLeftFoot", audio["LeftFoot"]);
            Assets.Set(playerAudio, "_audioSourceRightFoot", audio["RightFoot"]);
            Assets.Set(playerAudio, "_audioSourceNoiseSuit", audio["SuitNoise"]);
            Assets.Set(playerAudio, "_audioSourceEffects", audio["Effects"]);
            Assets.Set(playerAudio, "_audioSource2DEffects", audio["Effects2D"]);
            // PlayerClips gives Footstep1 to Footstep3 here.
            Assets.Set(playerAudio, "_footStepsClips", PlayerClips("Footstep", 3));
            Assets.Set(playerAudio, "_footStepsRunClips", PlayerClips("FootstepRun", 3));
            Assets.Set(playerAudio, "_noiseSuitClips", PlayerClips("SuitNoise", 3));
            Assets.Set(playerAudio, "_throwClips", PlayerClips("Throw", 2));
            Assets.Set(playerAudio, "_pickUpClips", PlayerClips("PickUp", 2));
            Assets.Set(playerAudio, "_addMoney", Media.Clip("AddMoney", 0.5f));
            Assets.Set(playerAudio, "_stationAmbientClip", Media.Clip("StationAmbient", 30f));
            Assets.Set(playerAudio, "_spaceAmbientClip", Media.Clip("SpaceAmbient", 30f));
            Assets.Set(playerAudio, "_playerMovement", movement);
            Assets.Set(playerAudio, "_inventoryView", inventoryView);
            Assets.Set(playerAudio, "_steamPlayer", steamPlayer);

            var mouth = root.AddComponent<PlayerMouthAnimator>();
            // One jaw: closed at zero rotation, open at (25, 0, 0).
            Assets.Set(mouth, "_fishJaws", new List<FishJawConfig>
                { new FishJawConfig { JawBone = jaw.transform, ClosedRotation = Vector3.zero, OpenRotation = new Vector3(25f, 0f, 0f) } });
            // The mouth reads the same Voice source that VcAudioOutput and PlayerVoiceController
            // are given.
            Assets.Set(mouth, "_audioSource", audio["Voice"]);

            // Voice: the microphone, push-to-talk, its input gain and the voice's playback.
            var mic = root.AddComponent<VcMicAudioInput>();
            var pushToTalk = root.AddComponent<PlayerVoicePushToTalk>();
            Assets.Set(pushToTalk, "_micInput", mic);
            var inputFilter = root.AddComponent<PlayerVolumeInputFilter>();
            Assets.Set(root.AddComponent<VcAudioOutput>(), "_audioSource", audio["Voice"]);
            var voice = root.AddComponent<PlayerVoiceController>();
            Assets.Set(voice, "_voiceSource", audio["Voice"]);
            // The voice controller gets a _coveredVolume of 0.3.
            Assets.Set(voice, "_coveredVolume", 0.3f);

            // The settings component reaches the camera, the mic, push-to-talk and the input
            // filter.
            var settings = root.AddComponent<PlayerSettings>();
            Assets.Set(settings, "_playerCamera", playerCamera);
            Assets.Set(settings, "_audioInput", mic);
            Assets.Set(settings, "_playerVoicePushToTalk", pushToTalk);
            Assets.Set(settings, "_playerVolumeInputFilter", inputFilter);
            root.AddComponent<PlayerSaves>();

            // Published in PlayerPrefab and registered as a network prefab.
            PlayerPrefab = root;
            NetworkPrefabs.Add(root);
        }

        static partial void AddPlayerUiToGame()
        {
            // The item assets are built after the player prefab: the prefab's database references.
            foreach (var part in new MonoBehaviour[]
                     { PlayerPrefab.GetComponent<PlayerInventoryView>(), PlayerPrefab.GetComponent<PlayerItemUsage>(), PlayerPrefab.GetComponent<PlayerVisualHandsView>() })
                Assets.Set(part, "_itemsDatabase", ItemsDatabase);

            // The HUD's own canvas, separate from the menus and items canvases.
            var canvas = Canvas("PlayerCanvas");
            var hud = UI("PlayerHUD", canvas).AddComponent<PlayerHUD>();
            var t = hud.transform;
            Assets.Set(hud, "_healthText", Text("HealthText", t));
            Assets.Set(hud, "_healthFillImage", UI("HealthFill", t).AddComponent<Image>());
            Assets.Set(hud, "_losePanel", LosePanel);
            Assets.Set(hud, "_attentionPanel", HudPanel("AttentionPanel", t));
            // Find looks up the panel just made by name, so the text becomes its child and is
            // hidden with it. Each HudPanel call must come before its Find.
            Assets.Set(hud, "_attentionText", Text("AttentionText", t.Find("AttentionPanel")));
            Assets.Set(hud, "_arrivedPanel", HudPanel("ArrivedPanel", t));
            Assets.Set(hud, "_arrivedDaysRemainingText", Text("ArrivedDaysText", t.Find("ArrivedPanel")));
            Assets.Set(hud, "_paymentOverduePanel", HudPanel("PaymentOverduePanel", t));
            Assets.Set(hud, "_orderEndPanel", HudPanel("OrderEndPanel", t));
            Assets.Set(hud, "_orderRevenueText", Text("OrderRevenueText", t.Find("OrderEndPanel")));
            Assets.Set(hud, "_newQuotaPanel", HudPanel("NewQuotaPanel", t));
            Assets.Set(hud, "_staminaFillImage", UI("StaminaFill", t).AddComponent<Image>());
            // Stamina is made with UI, not Panel, so it starts active.
            Assets.Set(hud, "_staminaCanvas", UI("Stamina", t).AddComponent<CanvasGroup>());
            // InventoryView and ThrowItemView, which hide with the HUD while spectating, are in World.Items' ItemsCanvas.
        }

        /// <summary>
        /// Clip names are 1-based: ("Throw", 2) gives Throw1 and Throw2.
        /// </summary>
        static List<AudioClip> PlayerClips(string name, int count) =>
            Enumerable.Range(1, count).Select(i => Media.Clip(name + i, 0.3f)).ToList();

        /// <summary>
        /// A hidden panel with a CanvasGroup, which is what the HUD fields receive.
        /// </summary>
        static CanvasGroup HudPanel(string name, Transform parent)
        {
            var panel = Panel(name, parent);
            return panel.AddComponent<CanvasGroup>();
        }
    }
}
