/*
 * Runs the startup loading screen. After Steam initialization ends and an optional splash
 * finishes, it loads the map scene additively. Players with progress or finished tutorials get the
 * map at once; new players get the battle scene first, and the map load starts when the mentor
 * reports ready. LateUpdate spins a star ring that grows with load progress and, for new players,
 * drives a charge effect. When loading is done, a coroutine runs either a star collapse or a light
 * burst, then a circle blend that unloads the loading screen scene.
 */
using System.Collections;
using Assets.Game.Scripts.Audio;
using Assets.Game.Scripts.Data;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.Utilities;
using Assets.Game.Scripts.Visual.Effects;
using Assets.Game.Scripts.Visual.Models;
using Assets.Utilities.Types.Extensions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = System.Random;

namespace Assets.Game.Scripts.Visual
{
    public class LoadingScreen : MonoBehaviour
    {
        /// <summary>
        /// Divided by 100 to scale the fitted background, so the default of 100 leaves the camera's
        /// orthographic size unscaled.
        /// </summary>
        [SerializeField, Range(1, 1000)] private int _pixelPerUnit = 100;
        [SerializeField] private new Camera _camera;
        /// <summary>
        /// When set, OnEnable stretches the background to the screen's aspect ratio; otherwise the
        /// background keeps its scale as set in the scene.
        /// </summary>
        [SerializeField] private bool _fitToCameraFrame;

        [SerializeField] private SpriteRenderer _background;
        [SerializeField] private BackgroundPatternSetup _setup;

        [SerializeField] private Transform _starsContainer;
        [SerializeField] private float _starsAppearDuration = 1f;
        [SerializeField] private float _starsRotationSpeed = 1f;
        [SerializeField] private float _starsRotationAroundCenterSpeed = 1f;
        /// <summary>
        /// A second set of stars, shown only at the end of BlendToMap, where they fly outward while
        /// the circle blend runs.
        /// </summary>
        [SerializeField] private Transform _starsSpreadOutContainer;

        [SerializeField] private CircleBlend _circleBlend;

        [SerializeField] private Transform _lightRoot;
        [SerializeField] private SpriteRenderer _lightSource;
        [SerializeField] private Transform[] _lightRays;
        [SerializeField] private SpriteRenderer _lightRing;

        [SerializeField] private GameObject _glare;
        [SerializeField] private ChargeEffect _chargeEffect;

        [Header("Audio")]
        [SerializeField] private LoadingScreenTheme _theme;
        [SerializeField] private SoundEffect _blendToMapPreludeSoundEffect;
        [SerializeField] private SoundEffect _blendToMapConcludeSoundEffect;
        [SerializeField] private SoundEffect _firstLevelAppearSoundEffect;
        [SerializeField] private MusicTheme _firstLevelMusicTheme;
        [SerializeField] private AudioClip _initFirstLevelLoadSoundEffect;
        [SerializeField] private AudioClip _firstLevelLoadSoundEffect;

        [Space, SerializeField] private SplashImage _splashImage;

        private float _yOffset;
        private Color _color;
        private Vector3 _lateCameraPosition;

        /// <summary>
        /// Null until the map scene load starts. LateUpdate uses null to choose the idle spin over
        /// the progress display, and sets it back to null once the load is done so the blend starts
        /// only once.
        /// </summary>
        private AsyncOperation _mainSceneLoadingOperation;

        private SpriteRenderer[] _stars;
        /// <summary>
        /// Elapsed seconds for each star, driving its spin angle and, while loading, its grow-in
        /// scale.
        /// </summary>
        private float[] _starsUpdateTimes;
        
        private float _angleBetweenStars;
        /// <summary>
        /// Accumulated rotation of the whole star ring, in degrees. BlendToMap reuses it, so the
        /// ring continues from the angle LateUpdate left.
        /// </summary>
        private float _angleOffset;

        private float _activeStarRotationSpeed;

        /// <summary>
        /// Set only on the new-player path, by MentorModelOnReady; while it is set, LateUpdate can
        /// turn on the charge effect.
        /// </summary>
        private MentorModel _mentorModel;

        /// <summary>
        /// Static, so IsActive reports whether any loading screen instance is currently enabled.
        /// </summary>
        private static bool _isActive;


        public static bool IsActive => _isActive;


        private void Awake()
        {
            _stars = _starsContainer.GetComponentsInChildren<SpriteRenderer>();
            _starsUpdateTimes = new float[_stars.Length];

            // Every star starts at zero x and y scale, so LateUpdate can grow each one in as it is
            // revealed.
            for (int i = 0; i < _starsContainer.childCount; i++)
            {
                _stars[i].transform.localScale = new Vector3(0f, 0f, 1f);
            }

            // Even spacing on the ring: with 8 stars, each sits 45 degrees from the next.
            _angleBetweenStars = 360f / _stars.Length;

            // Steam is initialized here, before OnEnable polls its init progress state.
            SteamHandler.Initialize();
        }

        private void OnDisable()
        {
            CameraDirector.PositionUpdated -= CameraDirectorOnPositionUpdated;

            _isActive = false;
            CriticalInstancesInActionCollection.Remove(this);
        }

        private void OnEnable()
        {
            CriticalInstancesInActionCollection.Add(this);
            _isActive = true;

            if (_fitToCameraFrame)
            {
                // With 100 pixels per unit and an orthographic size of 5, height is 5 × 1 / 2 =
                // 2.5, and on a 16:9 screen width is 2.5 × 1.778 ≈ 4.44.
                float scale = _pixelPerUnit / 100f;
                float height = (_camera.orthographicSize * scale) / 2;
                float width = ((float) Screen.width / Screen.height) * height;
                _background.transform.localScale = new Vector3(width, height, 1);
            }

            _background.drawMode = SpriteDrawMode.Tiled;
            _setup.Apply(_background);

            _activeStarRotationSpeed = _starsRotationSpeed;

            var steamHandler = SteamHandler.Instance;
            // The second delegate returns true only after Steam initialization has ended, whether
            // it failed or succeeded. It is the condition for the first delegate, which calls
            // InitLoading directly when no splash image is set, or as the splash's callback
            // otherwise.
            this.ExecuteIfTrue(() =>
            {
                if (_splashImage == null)
                {
                    InitLoading();
                }
                else
                {
                    _splashImage.Play(InitLoading);
                }
            },
            () =>
            {
                SteamHandler.InitProgress progress = steamHandler.InitProgressState;
                return progress == SteamHandler.InitProgress.Failed || progress == SteamHandler.InitProgress.Succeeded;
            });
        }

        private void InitLoading()
        {
            // Returning players see the star ring and the map load starts after 0.1 s. New players
            // get the battle scene first with the stars hidden, and the map load waits for the
            // mentor's Ready event.
            if (UserData.HasProgressData || UserData.TutorialsCompleted)
            {
                _starsContainer.gameObject.SetActiveSafe(true);
                this.ExecuteWithDelay(() =>
                {
                    _mainSceneLoadingOperation = SceneManager.LoadSceneAsync((int)Scenes.MainMap, LoadSceneMode.Additive);
                    _mainSceneLoadingOperation.completed += MainSceneLoadingOperationOnCompleted;
                }, 0.1f);
            }
            else
            {
                // The subscription is made before the battle scene load is scheduled.
                // MentorModelOnReady starts the map load and then unsubscribes itself.
                MentorModel.Ready += MentorModelOnReady;
                this.ExecuteWithDelay(() => SceneManager.LoadSceneAsync((int) Scenes.Battle, LoadSceneMode.Additive), 0.1f);
                _starsContainer.gameObject.SetActiveSafe(false);
            }
        }

        private void LateUpdate()
        {
            // Before the map load exists, stars only spin in place using their own elapsed time;
            // their positions and scales are left untouched.
            if (_mainSceneLoadingOperation == null)
            {
                if (_starsContainer.gameObject.activeInHierarchy)
                {
                    for (int i = 0; i < _stars.Length; i++)
                    {
                        _starsUpdateTimes[i] += Time.deltaTime;
                        float angle = _starsUpdateTimes[i] * _activeStarRotationSpeed;
                        _stars[i].transform.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);
                    }
                }

                return;
            }
            
            if (_starsContainer.gameObject.activeInHierarchy)
            {
                _angleOffset += _starsRotationAroundCenterSpeed * Time.deltaTime;

                var radius = new Vector3(0f, 0.8f, 0f);
                // The visible star count follows progress × 1.1, clamped to 1. With 10 stars,
                // progress 0.5 gives 5.5, which rounds to 6; progress 0.9 gives 0.99, which rounds
                // to 10.
                var starsLength = Mathf.RoundToInt(Mathf.Clamp01(_mainSceneLoadingOperation.progress * 1.1f) * _stars.Length);

                for (int i = 0; i < starsLength; i++)
                {
                    // Stars are revealed from the end of the array backwards, so with 10 stars the
                    // first one revealed is index 9.
                    int index = _stars.Length - i - 1;
                    _starsUpdateTimes[index] += Time.deltaTime;

                    float angle = _starsUpdateTimes[index] * _starsRotationSpeed;
                    _stars[index].transform.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);

                    // Each revealed star grows from zero over _starsAppearDuration seconds: with a
                    // duration of 1, 0.5 s of accumulated time gives half scale.
                    float scale = Mathf.Clamp01(_starsUpdateTimes[index] / _starsAppearDuration);
                    _stars[index].transform.localScale = new Vector3(scale, scale, 1f);

                    // Each star sits on a circle of radius 0.8 at its slot angle plus the shared
                    // ring offset. The whole ring turns around the centre while each star also
                    // spins on its own axis.
                    _stars[index].transform.localPosition = Quaternion.AngleAxis(_angleOffset + index * _angleBetweenStars, Vector3.forward) * radius;
                }
            }

            // On the new-player path only, and after the mentor's appear animation, the charge
            // effect is switched on and follows load progress.
            if (_mentorModel != null && !UserData.HasProgressData && _mentorModel.AppearAnimationFinished)
            {
                if (!_chargeEffect.gameObject.activeInHierarchy)
                {
                    _chargeEffect.gameObject.SetActive(true);
                }
                SetChargeEffectProgress(_mainSceneLoadingOperation.progress);
            }

            // When the load is done, every star snaps to full scale and this screen's camera is
            // hidden. The operation is cleared so this branch runs only once. After 0.2 s, the
            // blend coroutine matching the player's progress starts.
            if (_mainSceneLoadingOperation.isDone)
            {
                for (int i = 0; i < _stars.Length; i++)
                {
                    _stars[i].transform.localScale = Vector3.one;
                }

                _mainSceneLoadingOperation = null;
                _camera.gameObject.SetActiveSafe(false);

                this.ExecuteWithDelay(()=> StartCoroutine(UserData.HasProgressData || UserData.TutorialsCompleted ? BlendToMap() : BlendIntoFirstLevel()), 0.2f);
            }
        }

        private void Start()
        {
            AddressablesInitHandle.Init();
        }

        private void MainSceneLoadingOperationOnCompleted(AsyncOperation operation)
        {
            // The screen takes the main camera's x and y but keeps its own z, then follows
            // CameraDirector moves. The handler removes itself, so it runs for one completion
            // only.
            if (Camera.main != null)
            {
                var cameraPosition = Camera.main.transform.position;
                cameraPosition.z = transform.position.z;
                transform.position = cameraPosition;

                CameraDirector.PositionUpdated += CameraDirectorOnPositionUpdated;
            }
            _mainSceneLoadingOperation.completed -= MainSceneLoadingOperationOnCompleted;
        }
        
        private void MentorModelOnReady(MentorModel mentorModel)
        {
            _mentorModel = mentorModel;
            // The map load starts only here on the new-player path. If a theme is set, its two
            // sounds wait until the mentor's appear animation finishes. The handler then
            // unsubscribes itself, so later Ready events are ignored.
            _mentorModel.Appear(MentorModel.AppearType.LoadingScreen);

            _mainSceneLoadingOperation = SceneManager.LoadSceneAsync((int)Scenes.MainMap, LoadSceneMode.Additive);
            _mainSceneLoadingOperation.completed += MainSceneLoadingOperationOnCompleted;

            if (_theme != null)
            {
                this.ExecuteIfTrue(() =>
                {
                    _theme.PlayOnce(_initFirstLevelLoadSoundEffect);
                    _theme.PlayOnce(_firstLevelLoadSoundEffect);
                }, () => _mentorModel.AppearAnimationFinished);
            }
            MentorModel.Ready -= MentorModelOnReady;
        }
        
        private void CameraDirectorOnPositionUpdated(Vector3 p)
        {
            p.z = transform.position.z;
            transform.position = p;
        }
        /// <summary>
        /// Progress is clamped to 0..1 and mapped onto the charge effect, so the effect quickens as
        /// loading advances. At 0.5, dot pulse speed is 17.5, dot scale 1.75, ring end scale 0.75,
        /// ring scale-up duration 1.125 and sparkle delay 1.125.
        /// </summary>
        private void SetChargeEffectProgress(float value)
        {
            if (value < 0f)
            {
                value = 0f;
            }
            else if (value > 1f)
            {
                value = 1f;
            }

            _chargeEffect.DotPulseSpeed = Mathf.Lerp(10f, 25f, value);
            _chargeEffect.DotScale = Mathf.Lerp(1f, 2.5f, value);
            _chargeEffect.RingEndScale = Mathf.Lerp(0.5f, 1f, value);
            _chargeEffect.RingScaleUpDuration = Mathf.Lerp(1.5f, 0.75f, value);
            _chargeEffect.SparkleSpawnDelay = Mathf.Lerp(2f, 0.25f, value);
        }

        private IEnumerator BlendIntoFirstLevel()
        {
            // wait until battle scene loaded
            yield return new WaitUntil(() => Camera.main != null);
            // The transition waits until both the mentor's appear animation and the puzzle's Ready
            // state are reached.
            yield return new WaitUntil(() => _mentorModel.AppearAnimationFinished);
            yield return new WaitUntil(() => GameplayFrame.Instance.PuzzleManager.PlayableState == PuzzleManager.PuzzlePlayableState.Ready);

            _mentorModel.MoveToTutorialPosition();
            _firstLevelAppearSoundEffect?.Play();
            if (_firstLevelMusicTheme != null)
            {
                SoundManager.Instance.PlayMusicTheme(_firstLevelMusicTheme);
            }
            _theme?.FadeOut();

            if (_chargeEffect.gameObject.activeInHierarchy)
            {
                _chargeEffect.gameObject.SetActive(false);
            }

            Color lightSourceColor = new Color(1f, 1f, 1f, 0f);
            _lightSource.color = lightSourceColor;

            float[] lightRayScales = new float[_lightRays.Length];

            // Rays are spaced evenly, each jittered by up to a quarter slot either way, and the
            // whole set is turned by one random angle. With 8 rays the slot is 45 degrees and the
            // jitter is at most 11.25 degrees. Target widths are random between 0.5 and 2, doubled
            // for odd indices.
            var singleLightRayArea = 360f / _lightRays.Length;
            float randomAngle = UnityEngine.Random.Range(0f, singleLightRayArea);

            for (int i = 0; i < _lightRays.Length; i++)
            {
                float angle = singleLightRayArea * i + UnityEngine.Random.Range(-0.25f, 0.25f) * singleLightRayArea;
                _lightRays[i].localRotation = Quaternion.AngleAxis(randomAngle + angle, Vector3.forward);
                _lightRays[i].localScale = new Vector3(0f, 1f, 1f);
                lightRayScales[i] = UnityEngine.Random.Range(0.5f, 2f) * (1 + (i % 2));
            }

            // The glare shows for 0.13 s before the burst.
            _glare.SetActiveSafe(true);
            yield return new WaitForSeconds(0.13f);
            _glare.SetActiveSafe(false);


            float duration = 0.25f;
            float time = 0f;

            while (time < duration)
            {
                time += Time.deltaTime;
                float progress = time / duration;
                if (progress > 1f)
                {
                    progress = 1f;
                }

                float opacity = progress * progress;
                // Over 0.25 s, the light source fades in as progress squared. Ray width rises from
                // 0 to full at progress 0.5 and falls back to 0; at progress 0.25 it is 1 − (0.5 −
                // 1)² = 0.75. The light root spins 360 degrees per second.
                float rayScale = 1 - ((progress * 2 - 1) * (progress * 2 - 1));

                lightSourceColor.a = opacity;
                _lightSource.color = lightSourceColor;

                for (int i = 0; i < _lightRays.Length; i++)
                {
                    _lightRays[i].localScale = new Vector3(rayScale * lightRayScales[i], 1f, 1f);
                }

                _lightRoot.localRotation *= Quaternion.AngleAxis(Time.deltaTime * 360, Vector3.forward);

                yield return new WaitForEndOfFrame();
            }

            // After the burst, the rays collapse, the stars and light source are hidden, and the
            // expanding ring takes over.
            for (int i = 0; i < _lightRays.Length; i++)
            {
                _lightRays[i].localScale = new Vector3(0f, 1f, 1f);
            }

            _starsContainer.gameObject.SetActiveSafe(false);

            lightSourceColor.a = 0f;
            _lightSource.color = lightSourceColor;

            _lightRing.transform.localScale = new Vector3(0.75f, 0.75f, 1f);
            _lightRing.gameObject.SetActiveSafe(true);
            Color lightRingColor = new Color(1f, 1f, 1f, 1f);

            // The circle blend reveals the loaded scene, and its callback unloads the loading
            // screen scene.
            _circleBlend.ShowScene(delegate { SceneManager.UnloadSceneAsync((int)Scenes.LoadingScreen); });
            _background.gameObject.SetActiveSafe(false);

            duration = 0.25f;
            time = 0f;


            while (time < duration)
            {
                time += Time.deltaTime;
                float progress = time / duration;
                if (progress > 1f)
                {
                    progress = 1f;
                }

                // Over 0.25 s, the ring grows from 0.75 to 5 times its size while fading from
                // opaque to transparent. At progress 0.5 it is 2.875 and half opaque.
                float scale = Mathf.Lerp(0.75f, 5, progress);
                _lightRing.transform.localScale = new Vector3(scale, scale, 1f);

                lightRingColor.a = 1 - progress;
                _lightRing.color = lightRingColor;

                yield return new WaitForEndOfFrame();
            }

            _lightRing.gameObject.SetActiveSafe(false);
        }

        private IEnumerator BlendToMap()
        {
            yield return new WaitUntil(() => Camera.main != null);

            _blendToMapPreludeSoundEffect?.Play();
            _theme?.FadeOut();

            float duration = 0.3f;
            float time = 0f;
            while (time < duration)
            {
                time += Time.deltaTime;
                float progress = time / duration;
                if (progress > 1f)
                {
                    progress = 1f;
                }
                // 3p² − 2p³ eases in and out: the radius swells from 0.8 to 1.2 over 0.3 s and
                // reaches 1.0 at progress 0.5. Stars keep the ring angle that LateUpdate left in
                // _angleOffset.
                float smoothstep = (-progress * progress * (2 * progress - 3));
                var radius = new Vector3(0f, Mathf.Lerp(0.8f, 1.2f, smoothstep), 0f);

                for (int i = 0; i < _stars.Length; i++)
                {
                    _stars[i].transform.localPosition = Quaternion.AngleAxis(_angleOffset + i * _angleBetweenStars, Vector3.forward) * radius;
                }
                yield return new WaitForEndOfFrame();
            }
            _blendToMapConcludeSoundEffect?.Play();

            duration = 0.15f;
            time = 0f;
            while (time < duration)
            {
                time += Time.deltaTime;
                float progress = time / duration;
                if (progress > 1f)
                {
                    progress = 1f;
                }
                float squaredProgress = progress * progress;
                // The ring then collapses to the centre in 0.15 s, speeding up toward the end
                // because progress is squared. At progress 0.5 the radius is Lerp(1.2, 0, 0.25) =
                // 0.9.
                var radius = new Vector3(0f, Mathf.Lerp(1.2f, 0f, squaredProgress), 0f);

                for (int i = 0; i < _stars.Length; i++)
                {
                    _stars[i].transform.localPosition = Quaternion.AngleAxis(_angleOffset + i * _angleBetweenStars, Vector3.forward) * radius;
                }
                yield return new WaitForEndOfFrame();
            }

            _glare.SetActiveSafe(true);
            this.ExecuteWithDelay(() => _glare.SetActiveSafe(false), 0.13f);

            _starsContainer.gameObject.SetActiveSafe(false);
            _starsSpreadOutContainer.gameObject.SetActiveSafe(true);

            var stars = _starsSpreadOutContainer.GetComponentsInChildren<SpriteRenderer>();
            var angleBetweenStars = 360f / stars.Length;
            Quaternion singleStarRotation = Quaternion.AngleAxis(72f, Vector3.forward);

            _circleBlend.ShowScene(delegate { SceneManager.UnloadSceneAsync((int)Scenes.LoadingScreen); });
            _background.gameObject.SetActiveSafe(false);

            var aspectRatio = (float) Screen.height / Screen.width;
            // The spread duration is the circle blend's duration scaled by screen aspect. On a
            // 16:9 landscape screen, height over width is 0.5625 and the multiplier is 1.875 ×
            // 0.5625 − 0.0546875 = 1.0, so both last equally long.
            var hardCodedMultiplier = 1.875f * aspectRatio - 0.0546875f;
            duration = _circleBlend.Duration * hardCodedMultiplier;
            time = 0f;

            while (time < duration)
            {
                time += Time.deltaTime;
                float progress = time / duration;
                if (progress > 1f)
                {
                    progress = 1f;
                }
                var radius = new Vector3(0f, Mathf.Lerp(0f, 7f, progress), 0f);

                for (int i = 0; i < stars.Length; i++)
                {
                    // The shared rotation starts at 72 degrees and advances once per star inside
                    // this loop. Each frame it turns by 25 × deltaTime degrees times the star
                    // count, and each star takes the value reached at its turn. Meanwhile the
                    // stars move out, evenly spaced, from radius 0 to 7.
                    singleStarRotation *= Quaternion.AngleAxis(25f * Time.deltaTime, Vector3.forward);

                    stars[i].transform.localPosition = Quaternion.AngleAxis(i * angleBetweenStars, Vector3.forward) * radius;
                    stars[i].transform.rotation = singleStarRotation;
                }

                yield return new WaitForEndOfFrame();
            }

            _starsSpreadOutContainer.gameObject.SetActiveSafe(false);
        }
    }
}
