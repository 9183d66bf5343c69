using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// First-person look limited to a cone around the starting facing, with smoothed yaw/pitch and a
/// roll that leans with turning speed.
/// </summary>
public class CameraLookController : MonoBehaviour
{
    [Header("References")]
    [Tooltip("The player body transform that rotates horizontally.")]
    [SerializeField] private Transform playerBody;

    [Header("Input")]
    [Tooltip("InputActionReference pointing to the Look action (Vector2 mouse delta).")]
    [SerializeField] private InputActionReference lookAction;

    [Header("Sensitivity")]
    [Tooltip("Mouse sensitivity multiplier.")]
    [Range(0.01f, 1f)]
    [SerializeField] private float mouseSensitivity = 0.12f;

    [Header("Clamp Limits (degrees from initial facing)")]
    [Tooltip("Maximum pitch angle looking up (positive value, inverted internally).")]
    [SerializeField] private float maxPitchUp = 80f;
    [Tooltip("Maximum pitch angle looking down (positive).")]
    [SerializeField] private float maxPitchDown = 80f;
    [Tooltip("Maximum yaw angle turning right (positive).")]
    [SerializeField] private float maxYawRight = 90f;
    [Tooltip("Maximum yaw angle turning left (positive value, inverted internally).")]
    [SerializeField] private float maxYawLeft = 90f;

    [Header("Head Float Effect")]
    [Tooltip("Smoothing time for pitch and yaw (lower = snappier, higher = floatier).")]
    [SerializeField] private float rotationSmoothTime = 0.06f;
    [Tooltip("How many degrees the camera rolls when turning. Creates a natural head-tilt feel.")]
    [SerializeField] private float rollIntensity = 0.018f;
    [Tooltip("Smoothing time for the roll return animation.")]
    [SerializeField] private float rollSmoothTime = 0.14f;
    [Tooltip("Maximum allowed roll angle in degrees.")]
    [SerializeField] private float maxRollAngle = 4f;

    // Number of initial frames whose mouse delta is ignored.
    private const int WarmupFrameCount = 3;
    /// <summary>
    /// Mouse delta in the first frames after enabling can be a large jump, which would snap the
    /// view.
    /// </summary>
    private int _warmupFrames = WarmupFrameCount; 

    // ── private state ──────────────────────────────────────────────────────
    // Raw target angle values driven by input (degrees, unclamped)
    private float _targetYaw;
    private float _targetPitch;

    // Smoothed values actually applied each frame
    private float _currentYaw;
    private float _currentPitch;
    private float _currentRoll;

    // Velocities required by SmoothDamp — must NOT be reset every frame
    private float _yawVelocity;
    private float _pitchVelocity;
    private float _rollVelocity;

    // Cached initial rotations so we can compute absolute offsets
    private Quaternion _initialBodyRotation;

    private void OnEnable()
    {
        _warmupFrames = WarmupFrameCount;
        if (lookAction != null)
            lookAction.action.Enable();
    }

    private void OnDisable()
    {
        if (lookAction != null)
            lookAction.action.Disable();
    }

    private void Start()
    {
        // Lock and hide the cursor for first-person look
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        // Cache starting rotations as the baseline
        _initialBodyRotation = playerBody != null ? playerBody.rotation : Quaternion.identity;

        // Priming the value
        _targetYaw = 0f;
        _targetPitch = 0f;
        // Angles are offsets from the cached start rotation, so zero means the initial facing.
        _currentYaw = 0f;
        _currentPitch = 0f;
        _currentRoll = 0f;
    }

    private void Update()
    {
        // Order matters: targets are read, then smoothed, then applied in the same frame.
        ReadInput();
        SmoothAngles();
        ApplyRotations();
    }

    // ── Step 1: read raw mouse delta and accumulate target angles ──────────

    private void ReadInput()
    {
        if (lookAction == null) return;

        Vector2 mouseDelta = lookAction.action.ReadValue<Vector2>();

        // Ignore the mouse delta during the first few frames
        if (_warmupFrames > 0)
        {
            _warmupFrames--;
            return;
        }

        _targetYaw   += mouseDelta.x * mouseSensitivity;
        // Subtracted so moving the mouse up gives negative pitch, which tilts the camera up around
        // X.
        _targetPitch -= mouseDelta.y * mouseSensitivity;

        // Clamp targets so we never exceed the designated degrees
        _targetYaw   = Mathf.Clamp(_targetYaw,   -maxYawLeft,  maxYawRight);
        // Only the targets are clamped; SmoothDamp approaches them from inside, so the applied
        // angles stay within range.
        _targetPitch = Mathf.Clamp(_targetPitch, -maxPitchUp, maxPitchDown);
    }

    // ── Step 2: smoothly chase the target angles ───────────────────────────

    private void SmoothAngles()
    {
        _currentYaw   = Mathf.SmoothDamp(_currentYaw,   _targetYaw,   ref _yawVelocity,   rotationSmoothTime);
        _currentPitch = Mathf.SmoothDamp(_currentPitch, _targetPitch, ref _pitchVelocity, rotationSmoothTime);

        // Roll tracks the negative of yaw velocity so the camera tilts
        // INTO the direction of travel, then slowly returns to zero.
        float targetRoll = Mathf.Clamp(-_yawVelocity * rollIntensity, -maxRollAngle, maxRollAngle);
        _currentRoll = Mathf.SmoothDamp(_currentRoll, targetRoll, ref _rollVelocity, rollSmoothTime);
    }

    // ── Step 3: apply smoothed values to transforms ────────────────────────

    private void ApplyRotations()
    {
        if (playerBody != null)
        {
            // Yaw goes on the body and pitch on this transform, so pitch stays local to the head
            // and never rolls the body.
            playerBody.rotation = _initialBodyRotation * Quaternion.Euler(0f, _currentYaw, 0f);
        }

        // Roll is applied as Z axis tilt so it reads as head-bob / dutch angle
        transform.localRotation = Quaternion.Euler(_currentPitch, 0f, _currentRoll);
    }
}
