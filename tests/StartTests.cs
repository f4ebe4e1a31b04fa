/*
 * Checks the game's startup flow and the mentor, logo, halo, demo popup and demo label behaviour,
 * stepping the engine with Until, Frames or EngineHost.RunSeconds between assertions. The first
 * two tests load the loading screen scene and follow it to the main map, once with no progress key
 * written and once with one. The other tests build single components through GameScenes, often
 * with private fields wired through Set, and check them in isolation. Several tests change shared
 * state, such as SteamAPI.RunningClientLanguage, CultureInfo.CurrentUICulture or PlayerPrefs,
 * before acting.
 */
using System;
using System.Globalization;
using System.Linq;
using Assets.Game._DemoRelated.Scripts;
using Assets.Game.Scripts.Audio;
using Assets.Game.Scripts.Data;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.Utilities;
using Assets.Game.Scripts.Visual;
using Assets.Game.Scripts.Visual.Effects;
using Assets.Game.Scripts.Visual.Models;
using Assets.Game.Scripts.Visual.UI;
using Example;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class StartTests : EngineTest
    {
        /// <summary>
        /// Casts the Scenes value straight to a build index, so each enum value must equal its
        /// scene's build index.
        /// </summary>
        private static bool IsLoaded(Scenes scene) => SceneManager.GetSceneByBuildIndex((int)scene).isLoaded;

        [Fact]
        public void AFirstRunRevealsTheFirstLevelOnceTheMentorHasAppearedAndThePuzzleIsReady()
        {
            // Unlike the returning-player test, this one writes no progress key to PlayerPrefs
            // before loading.
            GameScenes.Register();
            SceneManager.LoadScene((int)Scenes.LoadingScreen);
            // The startup is expected to go on with Steam initialisation reported as Failed.
            Assert.Equal(SteamHandler.InitProgress.Failed, SteamHandler.Instance.InitProgressState);
            Assert.NotNull(Object.FindObjectOfType<SplashImage>());

            // The splash image is present straight after loading and must be gone once a mentor is
            // active, while the main map is still not loaded.
            Until(() => MentorModel.ActiveMentorModel != null);
            MentorModel mentor = MentorModel.ActiveMentorModel;
            Assert.Null(Object.FindObjectOfType<SplashImage>());
            Assert.False(IsLoaded(Scenes.MainMap));

            // The ring end scale is sampled one frame after the mentor's appear animation ends. It
            // must have grown by the time the main map has loaded, while the loading screen is
            // still active.
            Until(() => mentor.AppearAnimationFinished);
            Frames(1);
            var charge = Object.FindObjectOfType<ChargeEffect>();
            float earlyRingEndScale = charge.RingEndScale;
            Until(() => IsLoaded(Scenes.MainMap));
            Assert.True(charge.RingEndScale > earlyRingEndScale);
            Assert.True(LoadingScreen.IsActive);

            // The puzzle is Ready and the first level music is playing only once the loading
            // screen scene has unloaded, and the mentor then reaches its tutorial position.
            Until(() => !IsLoaded(Scenes.LoadingScreen));
            Assert.False(LoadingScreen.IsActive);
            Assert.Equal(PuzzleManager.PuzzlePlayableState.Ready, GameplayFrame.Instance.PuzzleManager.PlayableState);
            AudioSource music = SoundManager.Instance.GetComponent<AudioSource>();
            Assert.True(music.isPlaying && music.clip.name == "First Level Music");
            Until(() => mentor.AtTheTutorialPosition);
        }

        [Fact]
        public void AReturningPlayerSeesTheStarsFollowTheMapLoadThenTheMapRevealed()
        {
            // Writing an empty JSON object under the progress key is what separates this run from
            // the first-run test.
            PlayerPrefs.SetString(UserData.ProgressDataKey, "{}");
            GameScenes.Register();
            SceneManager.LoadScene((int)Scenes.LoadingScreen);
            var loadingScreen = Object.FindObjectOfType<LoadingScreen>();
            // Counts star sprites under the "Stars" child whose x scale is above zero, so a star
            // counts as shown once it has started to grow.
            int StarsShown() => Child<Transform>(loadingScreen, "Stars").GetComponentsInChildren<SpriteRenderer>().Count(s => s.transform.localScale.x > 0f);

            // While the map loads, between 1 and 7 stars are shown, and all 8 once the main map is
            // loaded.
            Until(() => StarsShown() > 0);
            Assert.True(StarsShown() < 8);
            Until(() => IsLoaded(Scenes.MainMap));
            Assert.Equal(8, StarsShown());

            // With the main camera moved to (-3, 5, -10), one frame later the loading screen sits
            // at the camera's x and y with z at 0.
            Transform mapCamera = Camera.main.transform;
            mapCamera.position = new Vector3(-3f, 5f, -10f);
            Frames(1);
            Assert.Equal(new Vector3(-3f, 5f, 0f), loadingScreen.transform.position);

            // After "Stars Spread Out" turns on, a CircleBlend exists and the loading screen
            // unloads without the Battle scene being loaded.
            Until(() => Child<Transform>(loadingScreen, "Stars Spread Out").gameObject.activeSelf);
            Assert.NotNull(Object.FindObjectOfType<CircleBlend>());
            Until(() => !IsLoaded(Scenes.LoadingScreen));
            Assert.False(IsLoaded(Scenes.Battle));
        }

        [Fact]
        public void TheLogoFollowsSteamsLanguageWhenSteamRunsElseTheSystemLanguage()
        {
            // Three distinct sprites let Assert.Same tell which one was picked: index 0 for
            // _defaultLogo, 1 for _sChineseLogo and 2 for _tChineseLogo.
            var logos = new[] { new Sprite(), new Sprite(), new Sprite() };
            // The logo object starts inactive, so its fields are set before the component is first
            // enabled.
            Image image = Lay(() => GameScenes.Make("Logo", active: false).AddComponent<LocalizedLogoImage>()
                .Set("_defaultLogo", logos[0]).Set("_sChineseLogo", logos[1]).Set("_tChineseLogo", logos[2]).GetComponent<Image>());
            // The current UI culture is saved so the finally block restores it even if an
            // assertion fails, which keeps zh-CN from reaching other tests.
            CultureInfo culture = CultureInfo.CurrentUICulture;
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo("zh-CN");
                // With a zh-CN culture and Steam reporting tchinese, the Steam language wins and
                // _tChineseLogo is shown. The assertion reads the sprite right after
                // re-activation.
                SteamAPI.RunningClientLanguage = "tchinese";
                SteamHandler.Initialize();
                image.gameObject.SetActive(true);
                Assert.Same(logos[2], image.sprite);

                image.gameObject.SetActive(false);
                // Clearing the Steam language and initialising again leaves only the zh-CN
                // culture, which selects _sChineseLogo.
                SteamAPI.RunningClientLanguage = null;
                SteamHandler.Initialize();
                image.gameObject.SetActive(true);
                Assert.Same(logos[1], image.sprite);
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void TheMentorIsReadyAfterItsDelayOrAtOnceAndItsClipsReportThroughTheirEvents()
        {
            // The two mentors have delays of 0.5 s and 0 s. The zero-delay one is ready at once,
            // the other only after 0.5 s of engine time.
            MentorModel delayed = Lay(() => GameScenes.LayOutMentor(0.5f));
            MentorModel atOnce = Lay(() => GameScenes.LayOutMentor(0f));
            Assert.True(atOnce.IsReady);
            Assert.False(delayed.IsReady);
            EngineHost.RunSeconds(0.5f);
            Assert.True(delayed.IsReady);

            // Runs appear, move to the tutorial position and disappear in that order. The eyes
            // simulate during the disappearance, and one frame after it ends both the appear flag
            // and eye simulation are reset.
            delayed.Appear(MentorModel.AppearType.Tutorial);
            Until(() => delayed.AppearAnimationFinished);
            delayed.MoveToTutorialPosition();
            Until(() => delayed.AtTheTutorialPosition);
            var eyes = Child<CompensateOrientationOverTime>(delayed, "Mentor Eyes");
            delayed.Disappear();
            Assert.True(eyes.Simulate);
            Until(() => delayed.DisappearAnimationFinished);
            Frames(1);
            Assert.False(delayed.AppearAnimationFinished);
            Assert.False(eyes.Simulate);
        }

        [Fact]
        public void TheMentorsChildrenTurnUprightWhileItSimulates()
        {
            MentorModel mentor = Lay(() => GameScenes.LayOutMentor(0f));
            Transform body = Child<Transform>(mentor, "Mentor Body");
            // A 90° turn about z gives a quaternion w of cos(45°) ≈ 0.707. After two seconds the
            // body must still be turned (w < 0.8), while the eyes must be almost upright (w >
            // 0.9999).
            body.localRotation = Quaternion.AngleAxis(90f, Vector3.forward);

            mentor.Appear(MentorModel.AppearType.LoadingScreen);
            EngineHost.RunSeconds(2f);

            Assert.True(Child<Transform>(mentor, "Mentor Eyes").rotation.w > 0.9999f);
            Assert.True(body.rotation.w < 0.8f);
        }

        [Fact]
        public void TheMentorKeepsItsPlaceAndSizeOnScreenAsTheMainCameraMovesAndZooms()
        {
            // The camera is tagged MainCamera so that Camera.main returns it.
            Camera camera = Lay(() => GameScenes.Make("Camera").AddComponent<Camera>());
            camera.gameObject.tag = "MainCamera";
            MentorModel mentor = Lay(() => GameScenes.LayOutMentor(0f));

            // The expected values fit a scale of orthographicSize / 3 and a position of the
            // camera's x and y plus (1, -1) times that scale. Size 6 gives scale 2 and (2 + 2, 0 -
            // 2) = (4, -2); size 3 gives scale 1 and (3, -1).
            camera.transform.position = new Vector3(2f, 0f, -10f);
            camera.orthographicSize = 6f;
            Frames(1);

            Assert.Equal(new Vector3(4f, -2f, 0f), mentor.transform.position);
            Assert.Equal(new Vector3(2f, 2f, 1f), mentor.transform.localScale);

            camera.orthographicSize = 3f;
            Frames(1);
            Assert.Equal(new Vector3(3f, -1f, 0f), mentor.transform.position);
            Assert.Equal(new Vector3(1f, 1f, 1f), mentor.transform.localScale);
        }

        [Fact]
        public void TheHaloEasesIntoItsOrbit()
        {
            // The expected positions are offsets from 1 on each axis, the halo's centre.
            MentorHoverBehaviour halo = Lay(() => GameScenes.Make("Halo", null, 1f, 1f).AddComponent<MentorHoverBehaviour>());

            // After 0.5 s, x is 1 + 0.5·cos(0.5), and after 1 s, y is 1 + sin(1). These values fit
            // an orbit angle equal to the elapsed seconds and a radius equal to the seconds since
            // the halo was enabled.
            Frames(1, 0.5f);
            Near(1f + 0.5f * MathF.Cos(0.5f), halo.transform.localPosition.x);
            Frames(1, 0.5f);
            Near(1f + MathF.Sin(1f), halo.transform.localPosition.y);

            // Turned off and on again away from its centre, it eases out from the same centre.
            halo.gameObject.SetActive(false);
            halo.gameObject.SetActive(true);
            Frames(1, 0.5f);
            // After re-enabling, the angle carries on to 1.5 while the radius factor is back to
            // 0.5, so the ease restarts but the orbit angle is not reset.
            Near(1f + 0.5f * MathF.Cos(1.5f), halo.transform.localPosition.x);
        }

        [Fact]
        public void TheDemoPopupLocksGameplayInputUntilItIsClosed()
        {
            // The gameplay frame supplies the PlayerInput that the popup locks and unlocks.
            GameplayFrame frame = Lay(() => GameScenes.LayOutGameplayFrame("0"));
            PlayerInput input = frame.PlayerInput;
            // The popup root stays inactive while its fields are wired, and both views start
            // inactive so the test can see which one Open turns on.
            DemoFinishedPopup popup = Lay(() =>
            {
                GameObject root = GameScenes.Make("Popup", active: false);
                return root.AddComponent<DemoFinishedPopup>()
                    .Set("_customMouseCursor", GameScenes.Make("Cursor").AddComponent<CustomMouseCursor>())
                    .Set("_getTheGameView", GameScenes.Make("View", root, active: false))
                    .Set("_getTheGameViewSteam", GameScenes.Make("Steam View", root, active: false));
            });
            var cursor = Object.FindObjectOfType<CustomMouseCursor>();
            bool closed = false;

            // Opening sets the input scheme to Undefined and disables input, shows the system
            // cursor and hides the custom cursor. Before Steam is initialised below, Open shows
            // "View" rather than "Steam View".
            popup.Open(() => closed = true);
            Assert.Equal((PlayerInput.InputSchemes.Undefined, false, true, false), (input.InputScheme, input.InputEnabled, Cursor.visible, cursor.gameObject.activeSelf));
            Assert.True(Child<Transform>(popup, "View").gameObject.activeSelf);
            Assert.False(Child<Transform>(popup, "Steam View").gameObject.activeSelf);

            // Closing restores the Map scheme and enables input, hides the system cursor, brings
            // back the custom cursor, deactivates the popup and runs the callback passed to Open.
            popup.Close();
            Assert.Equal((PlayerInput.InputSchemes.Map, true, false, true, false), (input.InputScheme, input.InputEnabled, Cursor.visible, cursor.gameObject.activeSelf, popup.gameObject.activeSelf));
            Assert.True(closed);

            // Once Steam reports a language and is initialised, Open shows the Steam view instead;
            // here it is called with a null callback.
            SteamAPI.RunningClientLanguage = "english";
            SteamHandler.Initialize();
            popup.Open(null);
            Assert.True(Child<Transform>(popup, "Steam View").gameObject.activeSelf);
        }

        [Fact]
        public void TheDemoLabelStaysAtTheBottomLeftAndScalesWithTheZoom()
        {
            // The label is a child of the camera object, so its local position and scale are
            // relative to the camera.
            Camera camera = Lay(() =>
            {
                GameObject cameraObject = GameScenes.Make("Camera");
                cameraObject.tag = "MainCamera";
                cameraObject.AddComponent<CameraDirector>();
                GameScenes.Make("Label", cameraObject).AddComponent<DemoLabel>();
                return cameraObject.GetComponent<Camera>();
            });
            Transform label = Object.FindObjectOfType<DemoLabel>().transform;
            // At the starting orthographic size of 5, the label sits at the bottom-left of a 1920
            // x 1080 view: x = -5 × 1920 / 1080 ≈ -8.89 and y = -5.
            Assert.Equal(new Vector3(-5f * 1920f / 1080f, -5f, 0f), label.localPosition);

            // Size 8 moves the label to (-8 × 1920 / 1080, -8) ≈ (-14.22, -8) and doubles its
            // scale to 2.
            camera.orthographicSize = 8f;
            Frames(1);

            Assert.Equal(new Vector3(-8f * 1920f / 1080f, -8f, 0f), label.localPosition);
            Assert.Equal(new Vector3(2f, 2f, 1f), label.localScale);
        }
    }
}
