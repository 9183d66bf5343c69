// Stand-in for the Unity engine (UnityEngine): script messages, coroutines, game time and the
// frame loop that the host drives in place of the player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> s_live = new List<MonoBehaviour>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();
        internal bool _started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogWarning($"Coroutine couldn't be started because the game object '{gameObject.name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            Coroutine.s_running.Add(coroutine);
            // As in the engine, the routine runs at once up to its first yield.
            coroutine.Advance();
            return coroutine;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Coroutine.s_running.Where(c => c.owner == this)) c.stopped = true;
        }

        /// <summary>Calls the script's own method of that name, whatever its access, if it has one.</summary>
        internal void Send(string message, params object[] args)
        {
            Type type = GetType();
            if (!s_messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length <= args.Length);
                }
                s_messages[(type, message)] = method;
            }
            method?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : args, null);
        }

        internal override void Added() => s_live.Add(this);

        internal override void OnAwake() => Send("Awake");

        internal override void OnEnabled() => Send("OnEnable");

        internal override void OnDisabled() => Send("OnDisable");

        internal override void Deactivate()
        {
            base.Deactivate();
            // Deactivating the object stops its coroutines; disabling the script alone does not.
            StopAllCoroutines();
        }

        internal override void Destroyed()
        {
            StopAllCoroutines();
            if (_awoken) Send("OnDestroy");
            s_live.Remove(this);
        }
    }

    public sealed class Coroutine
    {
        internal static readonly List<Coroutine> s_running = new List<Coroutine>();
        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _waitingOn;
        private int _waitFrame;
        private double _waitStart;
        internal bool stopped;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            _stack.Push(routine);
        }

        internal bool Ready => _waitingOn switch
        {
            WaitForSeconds w => Time.s_time >= _waitStart + w.seconds - 1e-6,
            Coroutine c => c.done || c.stopped,
            _ => Time.s_frame > _waitFrame,
        };

        /// <summary>Runs until the next yield that must wait; a yielded IEnumerator runs nested.</summary>
        internal void Advance()
        {
            while (!stopped && _stack.Count > 0)
            {
                IEnumerator top = _stack.Peek();
                bool more = top.MoveNext();
                if (stopped) return;
                if (!more)
                {
                    _stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                _waitingOn = top.Current;
                _waitFrame = Time.s_frame;
                _waitStart = Time.s_time;
                return;
            }
            done = true;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>Checked once when yielded, then once a frame, as a nested routine.</summary>
    public sealed class WaitUntil : IEnumerator
    {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public object Current => null;

        public bool MoveNext() => !_predicate();

        public void Reset()
        {
        }
    }

    public static class Time
    {
        internal static double s_time;
        internal static int s_frame;

        public static float deltaTime { get; internal set; }
        public static float time => (float)s_time;
    }

    /// <summary>
    /// The host's side of the engine: it runs one frame at a time with the given game time and
    /// the mouse input of that frame, in the engine's order: Start, Update, coroutines, animators.
    /// </summary>
    public static class EngineHost
    {
        public static void RunFrame(float deltaTime, Vector2 mouseDelta = default, bool leftButtonPressed = false)
        {
            Time.deltaTime = deltaTime;
            Time.s_time += deltaTime;
            Time.s_frame++;
            Mouse.current.SetFrame(mouseDelta, leftButtonPressed);

            MonoBehaviour[] behaviours = MonoBehaviour.s_live.ToArray();
            foreach (MonoBehaviour b in behaviours.Where(b => b.isActiveAndEnabled && !b._started))
            {
                b._started = true;
                b.Send("Start");
            }
            foreach (MonoBehaviour b in behaviours.Where(b => b.isActiveAndEnabled && b._started))
            {
                b.Send("Update");
            }
            foreach (Coroutine c in Coroutine.s_running.ToArray())
            {
                if (!c.stopped && !c.done && c.Ready) c.Advance();
            }
            Coroutine.s_running.RemoveAll(c => c.stopped || c.done);
            foreach (Animator a in Object.FindObjectsOfType<Animator>().Where(a => a.enabled))
            {
                a.Tick(deltaTime);
            }
        }

        /// <summary>Drops the world, the clock and the global settings, for a new scene.</summary>
        public static void Reset()
        {
            GameObject.s_all.Clear();
            MonoBehaviour.s_live.Clear();
            Coroutine.s_running.Clear();
            Time.s_time = 0;
            Time.s_frame = 0;
            Time.deltaTime = 0f;
            Cursor.lockState = CursorLockMode.None;
            Mouse.current.position.value = new Vector2(Camera.ScreenWidth / 2f, Camera.ScreenHeight / 2f);
            Mouse.current.SetFrame(Vector2.zero, false);
            RenderSettings.Reset();
            Application.Reset();
        }
    }
}
