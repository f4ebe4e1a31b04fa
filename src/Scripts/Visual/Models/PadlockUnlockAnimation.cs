/*
 * Finds or lazily creates one shared padlock unlock animation and plays it at a requested
 * position. Play moves the animation object there, keeping its own z, and activates it. When the
 * animation's Finished event fires, the handler added in Init deactivates the object and sets the
 * finished flag, which the WaitUntil from CreateWaitUntilAnimationFinishedInstruction polls.
 */
namespace Assets.Game.Scripts.Visual.Models
{
    using System;
    using Assets.Utilities.Types.Extensions;
    using UnityEngine;


    [DisallowMultipleComponent]
    public class PadlockUnlockAnimation : MonoBehaviour
    {
        public static PadlockUnlockAnimation Instance
        {
            get
            {
                // After application quit no instance is found or created, and callers get null.
                if ( _quitting )
                {
                    return null;
                }

                if ( _instance != null )
                {
                    return _instance;
                }

                var instance = FindObjectOfType<PadlockUnlockAnimation>() ??
                               new GameObject( nameof( PadlockUnlockAnimation ) ).AddComponent<PadlockUnlockAnimation>();

                // AddComponent runs Awake, which may already have set _instance; either way Init
                // runs before the instance is returned.
                return ( _instance ?? ( _instance = instance ) ).Init();
            }
        }

        public bool AnimationFinished => _animationFinished;


        public void Play( Vector3 position )
        {
            if ( _animation == null )
            {
                return;
            }

            // Cleared before activation, so a wait created after Play lasts until this run
            // finishes.
            _animationFinished = false;

            position.z = _animation.transform.position.z;
            _animation.transform.position = position;
            _animation.gameObject.SetActiveSafe( true );
        }


        public CustomYieldInstruction CreateWaitUntilAnimationFinishedInstruction()
        {
            return new WaitUntil( WaitSafety );


            Boolean WaitSafety()
            {
                return _animationFinished;
            }
        }


        private PadlockUnlockAnimation Init()
        {
            // Awake and Instance both call Init, so this guard keeps Finished subscribed only
            // once.
            if ( _initialized )
            {
                return this;
            }

            _animation.Finished += AnimationFinished;

            _initialized = true;
            return this;


            void AnimationFinished()
            {
                _animation.gameObject.SetActiveSafe( false );
                _animationFinished = true;
            }
        }


        private void Awake()
        {
            if ( _instance != null &&
                 _instance != this )
            {
                // A duplicate destroys its whole GameObject, not only this component.
                Destroy( gameObject );
                return;
            }

            _instance = this;

            Init();
        }


        private void OnApplicationQuit()
        {
            _quitting = true;
        }


        private void OnDestroy()
        {
            if ( _quitting )
            {
                return;
            }

            if ( _instance == this )
            {
                _instance = null;
            }
        }


        [SerializeField]
        private PadlockUnlockAnimationEventHandler _animation;


        /// <summary>
        /// Starts true, so a wait created before any Play completes at once.
        /// </summary>
        private bool _animationFinished = true;
        private bool _initialized;

        private static PadlockUnlockAnimation _instance;
        private static bool _quitting;
    }
}
