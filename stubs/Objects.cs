// Stand-in for the Unity engine (UnityEngine): objects, game objects, components, transforms and
// their lifecycle, as the scripts rely on them. Only the members that src/ and example/ call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        internal bool _destroyed;

        public string name { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            // A destroyed object compares equal to null, as in the engine.
            bool aNull = a is null || a._destroyed;
            bool bNull = b is null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other is null && _destroyed;

        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj)
        {
            if (obj is null || obj._destroyed) return;
            // Destruction happens at once here: OnDisable and OnDestroy run inside this call, and
            // the object compares equal to null straight after. The engine delays the actual
            // destruction until after the current Update loop.
            obj.DestroyNow();
        }

        internal virtual void DestroyNow() => _destroyed = true;

        /// <summary>Components of type T on active objects, in creation order.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.s_all.Where(go => go.activeInHierarchy)
                .SelectMany(go => go._components.OfType<T>()).ToArray();
    }

    public enum PrimitiveType
    {
        Cylinder = 2,
        Cube = 3,
    }

    public enum Space
    {
        World,
        Self,
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_all = new List<GameObject>();
        internal readonly List<Component> _components = new List<Component>();
        private bool _activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            s_all.Add(this);
        }

        public Transform transform { get; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => _activeSelf;
        internal bool activeInHierarchy => _activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // The unit cube spans 1 on each axis; the unit cylinder is 1 wide and 2 tall.
            var size = type == PrimitiveType.Cube ? Vector3.one : new Vector3(1f, 2f, 1f);
            go.AddComponent<MeshRenderer>().localBounds = new Bounds(Vector3.zero, size);
            // Both shapes get a MeshCollider here, whereas the engine gives a cube a BoxCollider
            // and a cylinder a CapsuleCollider.
            go.AddComponent<MeshCollider>();
            return go;
        }

        public void SetActive(bool value)
        {
            if (value == _activeSelf) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (was != activeInHierarchy) ActivationChanged(!was);
        }

        /// <summary>Runs deferred Awake and OnEnable, or OnDisable, down the hierarchy.</summary>
        internal void ActivationChanged(bool active)
        {
            foreach (Component c in _components.ToArray())
            {
                if (active) c.Activate();
                else c.Deactivate();
            }
            foreach (Transform child in transform._children.ToArray())
            {
                if (child.gameObject._activeSelf) child.gameObject.ActivationChanged(active);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes<RequireComponent>(true))
            {
                if (!req.type.IsAbstract && GetComponent(req.type) == null) AddComponent(req.type);
            }
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            _components.Add(component);
            CreateSerializedEvents(component);
            component.Added();
            if (activeInHierarchy) component.Activate();
            return component;
        }

        /// <summary>The engine's serializer never leaves a serialized UnityEvent field null.</summary>
        private static void CreateSerializedEvents(object target)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField));
                    if (serialized && typeof(UnityEventBase).IsAssignableFrom(f.FieldType) && f.GetValue(target) == null)
                        f.SetValue(target, Activator.CreateInstance(f.FieldType));
                }
            }
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        internal Component GetComponent(Type type) => _components.FirstOrDefault(type.IsInstanceOfType);

        internal IEnumerable<Component> ComponentsInChildren()
        {
            // Like the engine's default, inactive children are skipped.
            IEnumerable<Component> own = _components;
            // The object's own components are included even when the object itself is inactive. By
            // default, the engine's GetComponentInChildren returns a component only from an active
            // game object.
            return own.Concat(transform._children.Where(c => c.gameObject._activeSelf)
                .SelectMany(c => c.gameObject.ComponentsInChildren()));
        }

        internal override void DestroyNow()
        {
            foreach (Transform child in transform._children.ToArray()) child.gameObject.DestroyNow();
            foreach (Component c in _components.ToArray()) c.DestroyNow();
            transform._parent?._children.Remove(transform);
            s_all.Remove(this);
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        internal bool _awoken;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() => gameObject.ComponentsInChildren().OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => gameObject.ComponentsInChildren().OfType<T>().ToArray();

        internal virtual void Added()
        {
        }

        internal virtual void Activate() => _awoken = true;

        internal virtual void Deactivate()
        {
        }

        internal virtual void Destroyed()
        {
        }

        internal override void DestroyNow()
        {
            if (gameObject.activeInHierarchy) Deactivate();
            Destroyed();
            gameObject._components.Remove(this);
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (!_awoken || !gameObject.activeInHierarchy) return;
                if (value) OnEnabled();
                else OnDisabled();
            }
        }

        internal bool isActiveAndEnabled => _enabled && !_destroyed && gameObject.activeInHierarchy;

        internal override void Activate()
        {
            bool first = !_awoken;
            base.Activate();
            if (first) OnAwake();
            if (_enabled) OnEnabled();
        }

        internal override void Deactivate()
        {
            if (_enabled && _awoken) OnDisabled();
        }

        internal virtual void OnAwake()
        {
        }

        internal virtual void OnEnabled()
        {
        }

        internal virtual void OnDisabled()
        {
        }
    }

    public class Transform : Component
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        internal Transform parent => _parent;

        public Vector3 position
        {
            get => _parent is null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent is null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent is null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        internal Vector3 lossyScale => _parent is null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

        public Vector3 forward => rotation * Vector3.forward;

        /// <summary>
        /// Built from rotation and lossyScale rather than a full matrix, so it matches the engine
        /// only where no rotated child sits under a non-uniformly scaled parent. That is the case
        /// where the engine's lossy scale is only an approximation.
        /// </summary>
        internal Vector3 TransformPoint(Vector3 p) => rotation * Vector3.Scale(lossyScale, p) + position;

        internal Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale;
            Vector3 local = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            _parent?._children.Remove(this);
            _parent = newParent;
            newParent?._children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = newParent is null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
            if (wasActive != gameObject.activeInHierarchy) gameObject.ActivationChanged(!wasActive);
        }

        public void LookAt(Vector3 worldPosition)
        {
            rotation = Quaternion.LookRotation(worldPosition - position, Vector3.up);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self)
        {
            Quaternion delta = Quaternion.Euler(xAngle, yAngle, zAngle);
            if (relativeTo == Space.Self) localRotation = localRotation * delta;
            else rotation = delta * rotation;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// The new instance is named after its type here, whereas an instance from the engine's
        /// CreateInstance starts with an empty name.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T { name = typeof(T).Name };
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    /// <summary>
    /// This attribute and the Header, Range and TextArea attributes below drop their arguments. The
    /// engine's versions keep them in fields and use them only in the Inspector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute(int minLines, int maxLines)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type requiredComponent)
        {
            type = requiredComponent;
        }
    }
}
