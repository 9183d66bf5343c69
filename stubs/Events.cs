// Stand-in for the Unity engine (UnityEngine.Events): events with runtime listeners.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);

        public void RemoveListener(UnityAction call) => _listeners.RemoveAll(l => l == call);

        /// <summary>Calls the listeners present when it starts, so a listener may remove itself.</summary>
        public void Invoke()
        {
            foreach (UnityAction l in _listeners.ToArray()) l();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);

        public void RemoveListener(UnityAction<T0> call) => _listeners.RemoveAll(l => l == call);

        /// <summary>Calls the listeners present when it starts, so a listener may remove itself.</summary>
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> l in _listeners.ToArray()) l(arg0);
        }
    }
}
