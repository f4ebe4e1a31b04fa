/*
 * Plays the mentor's Animator states by name and keeps three flags that change only when the
 * matching *Finished methods are called; nothing in this class calls those methods itself.
 */
namespace Assets.Game.Scripts.Visual.Models
{
    using UnityEngine;


    [RequireComponent( typeof(Animator) )]
    public class MentorAnimationHandler : MonoBehaviour
    {
        public bool Appeared               { get; private set; }
        public bool Disappeared            { get; private set; }
        public bool AtTheTutorialPosition  { get; private set; }


        public void AppearAnimationFinished()
        {
            // Finishing an appear clears the disappear and tutorial-position flags, so after
            // either finish call only one of Appeared and Disappeared is true.
            Appeared              = true;
            Disappeared           = false;
            AtTheTutorialPosition = false;
        }


        public void DisappearAnimationFinished()
        {
            Disappeared           = true;
            Appeared              = false;
            AtTheTutorialPosition = false;
        }


        public void MoveToTutorialPositionFinished()
        {
            // Only this flag changes; Appeared keeps its value.
            AtTheTutorialPosition = true;
        }


        public void AppearLoadingScreen()
        {
            _animator.Play( "mentor_appear_loading_screen" );
        }


        public void AppearTutorial()
        {
            _animator.Play( "mentor_appear_tutorial" );
        }


        public void DisappearTutorial()
        {
            _animator.Play( "mentor_disappear_tutorial" );
        }


        public void MoveToTutorialPosition()
        {
            _animator.Play( "mentor_move_to_tutorial_pos" );
        }


        private void Awake()
        {
            // The Play methods use this reference, so they need Awake to have run first.
            _animator = GetComponent<Animator>();
        }


        private Animator _animator;
    }
}
