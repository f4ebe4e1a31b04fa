/*
 * Drives the mentor's visuals through MentorAnimationHandler, whose flags it exposes, and switches
 * the Simulate flag on child CompensateOrientationOverTime components as it appears or disappears.
 * While enabled, a coroutine keeps the object placed relative to the main camera, scaling its
 * offset and size by the camera's orthographic size against a reference of 3. On enable it becomes
 * ready, at once or after _isReadyDelay seconds, then raises the static Ready event and sets
 * ActiveMentorModel. Disabling stops both coroutines and clears ActiveMentorModel.
 */
namespace Assets.Game.Scripts.Visual.Models
{
    using System.Collections;
    using System;
    using Assets.Utilities.Types.Extensions;
    using UnityEngine;


    public class MentorModel : MonoBehaviour
    {
        public bool IsReady => _isReady;

        public bool AppearAnimationFinished => _mentorAnimationHandler.Appeared;

        public bool DisappearAnimationFinished => _mentorAnimationHandler.Disappeared;

        public bool AtTheTutorialPosition => _mentorAnimationHandler.AtTheTutorialPosition;


        /// <summary>
        /// Static, so subscribers hear every mentor instance becoming ready, not one particular
        /// object.
        /// </summary>
        public static event Action<MentorModel> Ready;


        /// <summary>
        /// Disabling any mentor sets this to null, whichever instance it held.
        /// </summary>
        public static MentorModel ActiveMentorModel;


        public enum AppearType
        {
            LoadingScreen,
            Tutorial
        }


        public void Appear( AppearType appearType )
        {
            switch ( appearType )
            {
                case AppearType.LoadingScreen:
                    _mentorAnimationHandler.AppearLoadingScreen();
                    break;
                case AppearType.Tutorial:
                    _mentorAnimationHandler.AppearTutorial();
                    break;
            }

            // Simulation is switched on as the appear animation starts, for either appear type.
            for ( int i = 0; i < _simulationEntities.Length; i++ )
            {
                _simulationEntities[i].Simulate = true;
            }
        }


        public void Disappear()
        {
            _mentorAnimationHandler.DisappearTutorial();
            // Turning simulation off is handed to ExecuteIfTrue together with a check of the
            // handler's Disappeared flag.
            this.ExecuteIfTrue( EvacuationAction, DisappearAction );


            void EvacuationAction()
            {
                for ( int i = 0; i < _simulationEntities.Length; i++ )
                {
                    _simulationEntities[i].Simulate = false;
                }
            }


            bool DisappearAction()
            {
                return _mentorAnimationHandler.Disappeared;
            }
        }


        public void MoveToTutorialPosition()
        {
            _mentorAnimationHandler.MoveToTutorialPosition();
        }


        private void Awake()
        {
            // Both are captured once and read in ObserveCamera as the offset and scale that apply
            // at a camera size of 3.
            _initialPosition = transform.position;
            _initialScale    = transform.localScale;

            // true includes inactive children, so entities that are disabled now are still
            // toggled.
            _simulationEntities = GetComponentsInChildren<CompensateOrientationOverTime>( true );
        }


        private void OnDisable()
        {
            if ( _observeCameraCoroutine != null )
            {
                StopCoroutine( _observeCameraCoroutine );
            }

            ActiveMentorModel = null;

            // Stopping the pending coroutine keeps a mentor that is disabled during its delay from
            // becoming ready or active later.
            if ( _isReadyCoroutine == null )
            {
                return;
            }

            StopCoroutine( _isReadyCoroutine );
            _isReadyCoroutine = null;
        }


        private void OnEnable()
        {
            _observeCameraCoroutine = StartCoroutine( ObserveCamera() );

            // A delay of zero or less makes the mentor ready synchronously inside OnEnable.
            if ( _isReadyDelay > 0 )
            {
                _isReadyCoroutine = StartCoroutine( BroadcastIsReady() );
            }
            else
            {
                _isReady = true;
                Ready?.Invoke( this );
                ActiveMentorModel = this;
            }
        }


        private IEnumerator ObserveCamera()
        {
            Camera mainCam = Camera.main;
            // Waits, one frame at a time, until a camera tagged as main exists.
            while ( mainCam == null )
            {
                mainCam = Camera.main;
                yield return new WaitForEndOfFrame();
            }

            // Starting from the origin with size 3 means a camera already at (0, 0) with that size
            // leaves the object where it is until the camera moves or zooms.
            Vector3 camPos = new Vector3( 0f, 0f );

            float initOrthographicSize = 3f;
            float orthographicSize = initOrthographicSize;

            Vector3 scale;
            Vector3 newPos;

            while ( true )
            {
                bool zoomed = Math.Abs( orthographicSize - mainCam.orthographicSize ) > 0.0001f;
                if ( zoomed )
                {
                    // Example: an initial scale of (1, 1, 1) at camera size 6 gives (2, 2, 1).
                    scale = _initialScale * ( mainCam.orthographicSize / initOrthographicSize );
                    scale.z = 1f;
                    transform.localScale = scale;
                    orthographicSize = mainCam.orthographicSize;
                }

                newPos = mainCam.transform.position;
                newPos.z = 0f;
                if ( zoomed || camPos != newPos )
                {
                    float multiplier = mainCam.orthographicSize / initOrthographicSize;
                    // Only the offset is scaled, e.g. initial (1, 0) with the camera at (2, 0) and
                    // size 6 gives (4, 0).
                    transform.position = newPos + _initialPosition * multiplier;
                    camPos = newPos;
                }

                yield return new WaitForEndOfFrame();
            }
        }


        private IEnumerator BroadcastIsReady()
        {
            // The delay uses scaled time, so a time scale of zero holds readiness back.
            yield return new WaitForSeconds( _isReadyDelay );

            _isReady = true;
            Ready?.Invoke( this );
            _isReadyCoroutine = null;

            ActiveMentorModel = this;
        }


        [SerializeField]
        private float _isReadyDelay;

        [SerializeField]
        private MentorAnimationHandler _mentorAnimationHandler;

        private Vector3 _initialPosition;
        private Vector3 _initialScale;

        private Coroutine _isReadyCoroutine;
        private Coroutine _observeCameraCoroutine;

        private CompensateOrientationOverTime[] _simulationEntities;

        private bool _isReady;
    }
}
