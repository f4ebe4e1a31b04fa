// Stand-in for the Unity engine's Animator and animation clips; not Unity's code. A clip is a
// placeholder of a length and its events; no curves are sampled.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public float time;
        public string functionName;
    }

    public sealed class AnimationClip : Object
    {
        private readonly List<AnimationEvent> _events = new List<AnimationEvent>();

        public float length { get; set; }

        public AnimationEvent[] events => _events.ToArray();

        public void AddEvent(AnimationEvent evt)
        {
            _events.Add(evt);
            _events.Sort((a, b) => a.time.CompareTo(b.time));
        }
    }

    /// <summary>
    /// Its states are its clips, named as they are; the first is the default state.
    /// </summary>
    public sealed class RuntimeAnimatorController : Object
    {
        public RuntimeAnimatorController(params AnimationClip[] clips)
        {
            animationClips = clips;
        }

        public AnimationClip[] animationClips { get; }
    }

    /// <summary>
    /// Plays one clip at a time, from its start, once. When the clip's time passes an event, the
    /// event's function is called on the object's scripts. Enabling it enters the default state.
    /// </summary>
    public sealed class Animator : Behaviour
    {
        private AnimationClip _clip;
        private float _time;
        private int _nextEvent;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void Play(string stateName)
        {
            AnimationClip clip = Array.Find(runtimeAnimatorController?.animationClips ?? new AnimationClip[0], c => c.name == stateName);
            if (clip == null)
            {
                Debug.LogError("Animator.Play: state '" + stateName + "' not found on " + name);
            }

            Enter(clip);
        }

        internal override void Enable()
        {
            AnimationClip[] clips = runtimeAnimatorController?.animationClips;
            Enter(clips != null && clips.Length > 0 ? clips[0] : null);
        }

        internal void Advance(float deltaTime)
        {
            if (_clip == null)
            {
                return;
            }

            AnimationClip clip = _clip;
            _time = Math.Min(_time + deltaTime, clip.length);
            AnimationEvent[] events = clip.events;
            while (_nextEvent < events.Length && events[_nextEvent].time <= _time && _clip == clip && Running)
            {
                EngineHost.SendMessage(gameObject, events[_nextEvent++].functionName);
            }
        }

        private void Enter(AnimationClip clip)
        {
            _clip = clip;
            _time = 0f;
            _nextEvent = 0;
        }
    }
}
