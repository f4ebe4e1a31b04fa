/*
 * Turns calls to its private AnimationFinished method into the Finished event that
 * PadlockUnlockAnimation subscribes to.
 */
namespace Assets.Game.Scripts.Visual.Models
{
    using System;
    using UnityEngine;


    public class PadlockUnlockAnimationEventHandler : MonoBehaviour
    {
        public event Action Finished;


        private void AnimationFinished()
        {
            Finished?.Invoke();
        }
    }
}
