namespace Assets.Game.Scripts.Visual.UI
{
    using System;
    using System.Collections;
    using Assets.Game.Scripts.Visual.Models;
    using UnityEngine;


    /// <summary>
    /// Sits on an area's locked state and plays the unlocking of the padlocks under it.
    /// </summary>
    public class AreaUnlockAnimation : MonoBehaviour
    {
        /// <summary>
        /// Plays the shown padlocks one after another, then calls onPadlockFlipped, and
        /// onDestroyArea after a pause.
        /// </summary>
        public IEnumerator Play( Action onPadlockFlipped, Action onDestroyArea )
        {
            var padlocks = GetComponentsInChildren<PadlockUnlockAnimationHandler>();
            for ( int i = 0; i < padlocks.Length; i++ )
            {
                yield return padlocks[i].Play();
            }

            onPadlockFlipped();

            yield return new WaitForSeconds( _destroyAreaDelay );

            onDestroyArea();
        }


        public void ResetToInitialState()
        {
            var padlocks = GetComponentsInChildren<PadlockUnlockAnimationHandler>( true );
            for ( int i = 0; i < padlocks.Length; i++ )
            {
                padlocks[i].ResetToInitialState();
            }
        }


        [SerializeField]
        private float _destroyAreaDelay = 0.5f;
    }
}
