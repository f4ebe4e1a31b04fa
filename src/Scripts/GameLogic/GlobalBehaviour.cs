using System;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// A manager of the gameplay frame it is laid out under. On Awake it joins that frame; a second
    /// one of a type the frame already has destroys itself instead.
    /// </summary>
    public abstract class GlobalBehaviour : MonoBehaviour
    {
        private bool _awaken;
        private Action<GlobalBehaviour> _onAwaken;

        protected GameplayFrame GameplayFrame { get; private set; }

        /// <summary>
        /// Runs the action now when this behaviour is awake, else once it wakes.
        /// </summary>
        public void ExecuteIfAwaken(Action<GlobalBehaviour> action)
        {
            if (_awaken)
            {
                action(this);
                return;
            }

            _onAwaken += action;
        }

        protected abstract bool InstanceOfTheSameTypeAssigned(GameplayFrame frame);

        private void Awake()
        {
            GameplayFrame frame = GetComponentInParent<GameplayFrame>();
            if (InstanceOfTheSameTypeAssigned(frame))
            {
                Destroy(this);
                return;
            }

            GameplayFrame = frame;
            frame.Join(this);

            _awaken = true;
            _onAwaken?.Invoke(this);
            _onAwaken = null;
        }
    }
}
