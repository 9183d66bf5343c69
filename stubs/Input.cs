// Stand-in for the Unity engine's Input System (UnityEngine.InputSystem): the mouse and actions
// bound to its controls. The host sets the mouse for each frame it runs.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();

        public Vector2Control position { get; } = new Vector2Control { value = new Vector2(Camera.ScreenWidth / 2f, Camera.ScreenHeight / 2f) };
        internal Vector2Control delta { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl();

        /// <summary>
        /// The frame's input: a locked cursor stays at the screen centre, a free one moves with the
        /// mouse within the screen.
        /// </summary>
        internal void SetFrame(Vector2 frameDelta, bool leftPressed)
        {
            delta.value = frameDelta;
            leftButton.wasPressedThisFrame = leftPressed;
            Vector2 p = Cursor.lockState == CursorLockMode.Locked
                ? new Vector2(Camera.ScreenWidth / 2f, Camera.ScreenHeight / 2f)
                : new Vector2(position.value.x + frameDelta.x, position.value.y + frameDelta.y);
            position.value = new Vector2(Mathf.Clamp(p.x, 0f, Camera.ScreenWidth), Mathf.Clamp(p.y, 0f, Camera.ScreenHeight));
        }
    }

    public class InputAction
    {
        private readonly string _binding;

        public InputAction(string name = null, string binding = null)
        {
            _binding = binding;
        }

        private bool _enabled;

        public void Enable() => _enabled = true;

        public void Disable() => _enabled = false;

        /// <summary>The bound mouse control's value this frame; default while disabled.</summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (!_enabled) return default;
            Vector2Control control = _binding == "<Mouse>/position" ? Mouse.current.position
                : _binding == "<Mouse>/delta" ? Mouse.current.delta : null;
            return control == null ? default : (TValue)(object)control.ReadValue();
        }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action) => new InputActionReference { action = action };
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class Vector2Control
    {
        internal Vector2 value;

        public Vector2 ReadValue() => value;
    }

    public class ButtonControl
    {
        public bool wasPressedThisFrame { get; internal set; }
    }
}
