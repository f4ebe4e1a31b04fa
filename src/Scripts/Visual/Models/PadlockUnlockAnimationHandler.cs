/*
 * Plays the shared padlock unlock animation at this object's position, hides the shackle and body
 * at once, and deactivates the object after the animation finishes; ResetToInitialState shows all
 * three again.
 */
namespace Assets.Game.Scripts.Visual.Models
{
    using System.Collections;
    using Assets.Utilities.Types.Extensions;
    using UnityEngine;


    public class PadlockUnlockAnimationHandler : MonoBehaviour
    {
        public IEnumerator Play()
        {
            PadlockUnlockAnimation animation = PadlockUnlockAnimation.Instance;
            animation.Play( transform.position );

            _padlockShackle.gameObject.SetActive( false );
            _padlockBody.gameObject.SetActive( false );

            // A caller's coroutine that yields Play resumes only after the shared animation's
            // finished flag turns true.
            yield return animation.CreateWaitUntilAnimationFinishedInstruction();
            gameObject.SetActiveSafe( false );
        }


        public void ResetToInitialState()
        {
            _padlockShackle.gameObject.SetActive( true );
            _padlockBody.gameObject.SetActive( true );
            gameObject.SetActiveSafe( true );
        }


        [SerializeField]
        private SpriteRenderer _padlockShackle;

        [SerializeField]
        private SpriteRenderer _padlockBody;
    }
}
