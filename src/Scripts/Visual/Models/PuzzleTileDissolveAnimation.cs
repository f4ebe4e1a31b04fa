/*
 * Runs a three-phase tile dissolve effect and then hands the object back. Phase one squashes and
 * stretches the colored pieces along an animation curve while the first piece and the whole object
 * rise; phase two swaps in white pieces with the same scales; phase three shows a white circle and
 * plays a shared sound. A star particle effect follows, onDone runs, and the object is stored
 * through its IStorable or deactivated. Play resets the pieces and restarts the coroutine, and
 * OnEnable starts a run at the origin with no callback.
 */
using Assets.Game.Scripts.Audio;

namespace Assets.Game.Scripts.Visual.Models
{
    using System.Collections;
    using System;
    using Assets.Game.Scripts.GameLogic;
    using Assets.Game.Scripts.Visual.Effects;
    using Assets.Utilities.Pool;
    using UnityEngine;


    public class PuzzleTileDissolveAnimation : MonoBehaviour
    {
        /// <summary>
        /// With no storable set, a finished run only deactivates the object.
        /// </summary>
        public void Init( IStorable storable )
        {
            _storable = storable;
        }


        public void Deinit()
        {
        }


        public void Play( Vector3 position, Action onDone )
        {
            // Registered on each Play and removed in OnDisable.
            CriticalInstancesInActionCollection.Add( this );

            // The handle is static, so one is created and shared by all instances.
            _soundEffectHandle ??= new ListetSoundEffectHandle( "PuzzleTilesCombined" );

            if ( _coroutine != null )
            {
                // A replaced run is stopped before reaching its onDone, which then never runs.
                StopCoroutine( _coroutine );
            }

            transform.position = position;

            for ( int i = 0; i < _colored.Length; i++ )
            {
                _colored[i].transform.localScale = Vector3.one;
                _colored[i].gameObject.SetActive( true );
            }

            for ( int i = 0; i < _white.Length; i++ )
            {
                _white[i].transform.localScale = Vector3.one;
                _white[i].gameObject.SetActive( false );
            }

            _whiteCircle.SetActive( false );

            _coroutine = StartCoroutine( Execute( onDone ) );
        }


        private void OnEnable()
        {
            // A Play call right after activation stops this run and starts the caller's.
            Play( Vector3.zero, null );
        }


        private void OnDisable()
        {
            CriticalInstancesInActionCollection.Remove( this );

            if ( _coroutine == null )
            {
                return;
            }

            StopCoroutine( _coroutine );
            _coroutine = null;
        }


        private IEnumerator Execute( Action onDone )
        {
            var position = transform.position;
            // Pairs the white pieces with the last colored ones; e.g. 5 colored and 3 white make
            // white i copy colored i + 2.
            int idxOffset = _colored.Length - _white.Length;


            float t = 0f;

            // A duration of zero or less skips this loop and leaves every piece at scale 1.
            while ( t < _phaseOneDuration )
            {
                t += Time.deltaTime;
                float progressT = t / _phaseOneDuration;
                if ( progressT > 1f )
                {
                    progressT = 1f;
                }


                float progress = _scaleProgress.Evaluate( progressT );

                for ( int i = 1; i < _colored.Length; i++ )
                {
                    // Piece 0 is not scaled; e.g. 5 pieces at progress 0.8 give piece 2 a prog of
                    // 0.4 and a scale of (0.6, 1.4, 1).
                    float prog = progress * i / ( _colored.Length - 1f );
                    _colored[i].transform.localScale = new Vector3( 1f - prog, 1f + prog, 1f );
                }

                float positionY = Mathf.Lerp( _firstElementStartY, _firstElementStopY, progressT );

                var pos = _colored[0].transform.localPosition;
                pos.y = positionY;
                _colored[0].transform.localPosition = pos;

                // The rise is added to the position saved at the start, so it does not build up
                // from frame to frame.
                transform.position = position + new Vector3( 0f, positionY, 0f );

                yield return new WaitForEndOfFrame();
            }


            for ( int i = 0; i < _colored.Length; i++ )
            {
                _colored[i].gameObject.SetActive( false );
            }

            for ( int i = 0; i < _white.Length; i++ )
            {
                _white[i].transform.localScale = _colored[i + idxOffset].transform.localScale;
                _white[i].gameObject.SetActive( true );
            }


            yield return new WaitForSeconds( _phaseTwoDuration );


            for ( int i = 0; i < _white.Length; i++ )
            {
                _white[i].gameObject.SetActive( false );
            }

            _whiteCircle.SetActive( true );


            _soundEffectHandle?.Play();


            yield return new WaitForSeconds( _phaseThreeDuration );


            _whiteCircle.SetActive( false );

            EffectsCollection.Instance.PlayStarParticleEffect( transform.position, _mainColor );

            // Cleared before onDone so the check below can tell whether the callback started a new
            // run.
            _coroutine = null;

            onDone?.Invoke();

            // A callback that replayed this animation keeps the object for the new run.
            if ( _coroutine != null )
            {
                yield break;
            }

            if ( _storable == null )
            {
                gameObject.SetActive( false );
            }
            else
            {
                _storable.Store();
            }
        }


        [SerializeField]
        private GameObject[] _colored;

        [SerializeField]
        private GameObject[] _white;

        [SerializeField]
        private GameObject _whiteCircle;

        [SerializeField]
        private Color _mainColor;

        [SerializeField]
        private AnimationCurve _scaleProgress;

        [SerializeField]
        private float _firstElementStartY;

        [SerializeField]
        private float _firstElementStopY;

        [SerializeField]
        private float _phaseOneDuration;

        [SerializeField]
        private float _phaseTwoDuration;

        [SerializeField]
        private float _phaseThreeDuration;


        private Coroutine _coroutine;

        private IStorable _storable;


        [NonSerialized]
        private static ListetSoundEffectHandle? _soundEffectHandle;
    }
}
