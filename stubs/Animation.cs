// Stand-in for the Unity engine (UnityEngine): animators driven by controller data that the host
// gives in place of the controller asset, and audio sources that keep time but play no sound.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A blank placeholder clip: a name and a length, no samples.</summary>
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        private bool _playing;
        private float _startTime;
        private float _oneShotsEnd;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }

        /// <summary>True while the clip or a one-shot still has time left to play.</summary>
        public bool isPlaying =>
            (_playing && clip != null && (loop || Time.time - _startTime < clip.length)) || Time.time < _oneShotsEnd;

        public void Play()
        {
            _playing = true;
            _startTime = Time.time;
        }

        public void Stop() => _playing = false;

        public void PlayOneShot(AudioClip oneShot) => _oneShotsEnd = Mathf.Max(_oneShotsEnd, Time.time + oneShot.length);
    }

    public sealed class AnimationEvent
    {
        public string functionName { get; set; }
        public float time { get; set; }
        public Object objectReferenceParameter { get; set; }
    }

    /// <summary>
    /// Stands in for the controller asset: the state that each trigger enters, with its length in
    /// seconds and the animation events its clip sends.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        internal sealed class State
        {
            internal string fullPath;
            internal float length;
            internal AnimationEvent[] events;
        }

        internal readonly Dictionary<int, State> transitions = new Dictionary<int, State>();

        public void AddState(string trigger, string fullPath, float length, params AnimationEvent[] events)
        {
            transitions[Animator.StringToHash(trigger)] = new State { fullPath = fullPath, length = length, events = events };
        }
    }

    public struct AnimatorStateInfo
    {
        internal string fullPath;

        public float normalizedTime { get; internal set; }

        /// <summary>Matches the full path ("Layer.State") or the state's own name.</summary>
        public bool IsName(string name) =>
            fullPath != null && (name == fullPath || name == fullPath.Substring(fullPath.IndexOf('.') + 1));
    }

    public class Animator : Behaviour
    {
        private readonly List<int> _triggers = new List<int>();
        private RuntimeAnimatorController.State _state;
        private float _stateTime;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public static int StringToHash(string name) => name.GetHashCode();

        public void SetTrigger(int id)
        {
            if (!_triggers.Contains(id)) _triggers.Add(id);
        }

        public void ResetTrigger(int id) => _triggers.Remove(id);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { fullPath = _state?.fullPath, normalizedTime = _state == null ? 0f : _stateTime / _state.length };

        /// <summary>
        /// A set trigger with a transition is consumed and enters its state; triggers without one stay
        /// set. Events whose time is passed this frame go to the object's scripts by method name.
        /// </summary>
        internal void Tick(float deltaTime)
        {
            int index = _triggers.FindIndex(t => runtimeAnimatorController?.transitions.ContainsKey(t) == true);
            float from = _stateTime;
            if (index >= 0)
            {
                _state = runtimeAnimatorController.transitions[_triggers[index]];
                _triggers.RemoveAt(index);
                from = -1f;
                _stateTime = 0f;
            }
            if (_state == null) return;
            _stateTime += deltaTime;
            foreach (AnimationEvent e in _state.events.Where(e => e.time > from && e.time <= _stateTime))
            {
                foreach (MonoBehaviour script in gameObject._components.OfType<MonoBehaviour>().ToArray())
                {
                    script.Send(e.functionName, e);
                }
            }
        }
    }
}
