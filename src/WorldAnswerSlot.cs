using System;
using UnityEngine;
using TMPro;

/// <summary>
/// World-space TextMeshPro object that visually floats and wiggles.
/// Always billboards toward the player camera.
/// Gaze confirmation fills each character's color over fillDuration seconds.
/// Pooled: call Setup() to activate/reuse, Hide() to deactivate.
/// </summary>
[RequireComponent(typeof(TextMeshPro))]
public class WorldAnswerSlot : MonoBehaviour
{
    [Header("References")]
    [Tooltip("Camera used for billboard facing and gaze. Falls back to Camera.main if unset.")]
    [SerializeField] private Camera playerCamera;

    [Header("Colors")]
    [SerializeField] private Color32 normalColor = new Color32(255, 255, 255, 255);
    [SerializeField] private Color32 fillColor = new Color32(255, 210, 60, 255);

    [Header("Fill")]
    [Tooltip("Seconds the player must gaze at this slot to confirm the answer.")]
    [SerializeField] private float fillDuration = 1.5f;

    [Header("Wiggle")]
    [Tooltip("Max rotation in degrees around Y axis for the idle wiggle.")]
    [SerializeField] private float wiggleAmplitude = 5f;
    [Tooltip("Oscillation speed of the Y-axis wiggle.")]
    [SerializeField] private float wiggleSpeed = 1.8f;
    [Tooltip("Max scale pulse amplitude as a fraction of base scale.")]
    [SerializeField] private float scaleAmplitude = 0.04f;
    [Tooltip("Speed of the scale pulse.")]
    [SerializeField] private float scaleSpeed = 2.2f;

    [Header("Shake (Final Question)")]
    [Tooltip("World-space amplitude of the random shake offset.")]
    [SerializeField] private float shakeAmplitude = 0.18f;
    [Tooltip("Speed multiplier of the shake oscillation.")]
    [SerializeField] private float shakeFrequency = 14f;

    private TextMeshPro _tmp;
    private bool _isHovered;
    private bool _isInteractable;
    private float _fillProgress;
    private float _phaseOffset;
    private Vector3 _baseLocalScale;
    private Vector3 _baseLocalPosition;
    private bool _isShaking;

    public int AnswerIndex { get; private set; }
    public event Action<int> OnAnswerConfirmed;

    void Awake()
    {
        _tmp = GetComponent<TextMeshPro>();
        // Scale and position are captured once. Wiggle and shake are applied relative to them and
        // overwrite the transform every frame.
        _baseLocalScale = transform.localScale;
        _baseLocalPosition = transform.localPosition;
        if (playerCamera == null)
            playerCamera = Camera.main;
    }

    // ---- Public API ----

    /// <summary>
    /// Configures and activates this slot. Optionally assigns a player camera for this narrative run.
    /// phaseOffset is applied to all wiggle oscillations to give each slot a different rhythm.
    /// </summary>
    public void Setup(string text, int index, Camera camera, float phaseOffset = 0f)
    {
        // The camera passed in wins. A null one falls back to Camera.main, even if a camera was
        // set in the Inspector.
        playerCamera = camera != null ? camera : Camera.main;
        AnswerIndex = index;
        _phaseOffset = phaseOffset;
        _fillProgress = 0f;
        _isHovered = false;
        _isInteractable = true;
        _isShaking = false;

        _tmp.text = text;
        gameObject.SetActive(true);
        // Runs after the text is set so a reused slot loses the fill colors left by its last
        // answer.
        ApplyVertexFill(0f);
    }

    public void Hide()
    {
        _isInteractable = false;
        _isShaking = false;
        // Restoring the base position keeps a hidden shaking slot from reappearing at an offset.
        transform.localPosition = _baseLocalPosition;
        gameObject.SetActive(false);
    }

    public void SetHovered(bool hovered)
    {
        _isHovered = hovered;
    }

    /// <summary>
    /// Start or stop the shake effect (used for the final shaking question).
    /// </summary>
    public void SetShaking(bool shake)
    {
        _isShaking = shake;
        if (!shake)
            transform.localPosition = _baseLocalPosition;
    }

    // ---- Update ----

    void Update()
    {
        // Order matters. The billboard sets rotation outright, the wiggle adds on top of it, and
        // the shake then overwrites position.
        ApplyBillboard();
        ApplyWiggle();
        ApplyShake();

        // The animation keeps running after confirmation; only the fill and the answer event stop.
        if (!_isInteractable)
            return;

        float prev = _fillProgress;
        float dir = _isHovered ? 1f : -1f;
        // The fill rises while hovered and drains when not. With fillDuration 1.5 at 60 fps it
        // changes by about 0.011 per frame, so a full fill takes 90 frames.
        _fillProgress = Mathf.Clamp01(_fillProgress + dir * Time.deltaTime / fillDuration);

        // When the fill stays put, such as at 0 while not hovered, the mesh is not rebuilt.
        if (!Mathf.Approximately(prev, _fillProgress))
            ApplyVertexFill(_fillProgress);

        if (_fillProgress >= 1f)
        {
            // Turning interaction off first means the answer fires only once until Setup is called
            // again.
            _isInteractable = false;
            OnAnswerConfirmed?.Invoke(AnswerIndex);
        }
    }

    // ---- Private ----

    private void ApplyBillboard()
    {
        if (playerCamera == null) return;

        transform.LookAt(playerCamera.transform.position);
        // LookAt points local +Z at the player. Rotate 180 degrees so the
        // readable front face also points at the player.
        transform.Rotate(0f, 180f, 0f);
    }

    private void ApplyWiggle()
    {
        float t = Time.time + _phaseOffset;

        // Smooth Y-axis oscillation around current facing
        float rotY = Mathf.Sin(t * wiggleSpeed) * wiggleAmplitude;
        transform.Rotate(0f, rotY, 0f, Space.Self);

        // Gentle scale pulse around the stable layout scale.
        float scale = 1f + Mathf.Sin(t * scaleSpeed + _phaseOffset * 0.3f) * scaleAmplitude;
        transform.localScale = _baseLocalScale * scale;
    }

    private void ApplyShake()
    {
        if (!_isShaking) return;

        float t = Time.time + _phaseOffset;
        float x = Mathf.Sin(t * shakeFrequency) * shakeAmplitude;
        // The different frequency and phase on y keep the path from being a line. With amplitude
        // 0.18, x spans ±0.18 and y spans ±0.108.
        float y = Mathf.Cos(t * shakeFrequency * 0.79f + 1.3f) * shakeAmplitude * 0.6f;
        transform.localPosition = _baseLocalPosition + new Vector3(x, y, 0f);
    }

    private void ApplyVertexFill(float progress)
    {
        // Forces a mesh rebuild so textInfo matches text set earlier in the same frame.
        _tmp.ForceMeshUpdate(false, false);

        TMP_TextInfo textInfo = _tmp.textInfo;
        if (textInfo.characterCount == 0) return;

        float count = textInfo.characterCount;

        for (int i = 0; i < textInfo.characterCount; i++)
        {
            TMP_CharacterInfo charInfo = textInfo.characterInfo[i];
            if (!charInfo.isVisible) continue;

            // Characters fill one after another. For 10 characters at progress 0.35, characters
            // 0-2 are full, character 3 is half filled and the rest are unfilled.
            float charFill = Mathf.Clamp01(progress * count - i);
            Color32 c = Color32.Lerp(normalColor, fillColor, charFill);

            int matIdx = charInfo.materialReferenceIndex;
            int vertIdx = charInfo.vertexIndex;
            Color32[] colors = textInfo.meshInfo[matIdx].colors32;
            // Each character is a quad, so all four of its vertices get the same color.
            colors[vertIdx + 0] = c;
            colors[vertIdx + 1] = c;
            colors[vertIdx + 2] = c;
            colors[vertIdx + 3] = c;
        }

        _tmp.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
    }
}
