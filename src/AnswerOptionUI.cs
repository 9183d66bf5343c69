/*
 * Turns a gaze hover into a confirmed answer. A caller sets the label and index through Setup and
 * toggles hover with SetHovered. Each frame, Update fills the progress image while the option is
 * hovered and drains it otherwise. When the fill reaches full, the option stops reacting and
 * raises OnAnswerConfirmed with its index.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;

public class AnswerOptionUI : MonoBehaviour
{
    [Header("References")]
    [Tooltip("Text label showing the answer.")]
    [SerializeField] private TextMeshProUGUI labelText;
    [Tooltip("Image used as the gaze-fill progress bar (Image Type: Filled, Fill Method: Horizontal).")]
    [SerializeField] private Image fillImage;

    [Header("Settings")]
    [Tooltip("Seconds the player must look at this option to confirm the selection.")]
    [SerializeField] private float fillDuration = 1.5f;

    public int AnswerIndex { get; private set; }
    public event Action<int> OnAnswerConfirmed;

    private bool _isHovered;
    private bool _isInteractable;
    private float _fillProgress;

    private void Awake()
    {
        // Auto-find text and fill image if not wired in Inspector
        if (labelText == null)
            labelText = GetComponentInChildren<TextMeshProUGUI>();

        // Falls back to the first child Image whose GameObject is named exactly Fill; if none
        // matches, fillImage stays null.
        if (fillImage == null)
        {
            Image[] images = GetComponentsInChildren<Image>();
            foreach (Image image in images)
            {
                if (image.gameObject.name == "Fill")
                {
                    fillImage = image;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Resets the fill and re-arms the option, so it must be called again before the option can
    /// confirm after a previous confirmation.
    /// </summary>
    public void Setup(string text, int index)
    {
        labelText.text = text;
        AnswerIndex = index;
        _fillProgress = 0f;
        _isInteractable = true;
        fillImage.fillAmount = 0f;
    }

    public void SetHovered(bool hovered)
    {
        _isHovered = hovered;
    }

    private void Update()
    {
        if (!_isInteractable) return;

        if (_isHovered)
        {
            // The fill rate is the inverse of fillDuration: with 1.5 seconds, a 60 fps frame adds
            // about 0.011, and continuous hover reaches 1 after 1.5 seconds.
            _fillProgress += Time.deltaTime / fillDuration;
            _fillProgress = Mathf.Clamp01(_fillProgress);
            fillImage.fillAmount = _fillProgress;

            if (_fillProgress >= 1f)
            {
                // Clearing this makes Update return early from the next frame on, so the event
                // fires once and the bar stays full instead of decaying.
                _isInteractable = false;
                OnAnswerConfirmed?.Invoke(AnswerIndex);
            }
        }
        else
        {
            // Decay back to 0 if player looks away
            _fillProgress -= Time.deltaTime / fillDuration;
            _fillProgress = Mathf.Clamp01(_fillProgress);
            fillImage.fillAmount = _fillProgress;
        }
    }
}
