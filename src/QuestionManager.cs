using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Main controller for the 3-D quiz scene.
/// Displays a <see cref="QuestionData"/> on a question canvas (question text and countdown timer)
/// and reveals the answers on world-space answer slots selected by the player's gaze.
/// Drives a typewriter reveal, a countdown timer, and fires UnityEvents on completion or failure.
/// </summary>
public class QuestionManager : MonoBehaviour
{
    [Header("UI — Question Panel (Screen Space)")]
    [Tooltip("Root canvas that holds the question text and timer. Enabled only during a question.")]
    [SerializeField] private Canvas questionCanvas;

    [Tooltip("TextMeshProUGUI that displays the question text with a typewriter effect.")]
    [SerializeField] private TextMeshProUGUI questionText;

    [Tooltip("TextMeshProUGUI showing the remaining seconds.")]
    [SerializeField] private TextMeshProUGUI timerText;

    [Tooltip("Image filled horizontally representing remaining time (Image Type: Filled).")]
    [SerializeField] private Image timerFillImage;

    [Header("Answer Slots")]
    [Tooltip("Fixed world-space TMP slots in TestLocation/Quiz (children 1–4). Assign in order.")]
    [SerializeField] private WorldAnswerSlot[] answerSlots = new WorldAnswerSlot[4];

    [Tooltip("Half-angle cone (degrees) within which the player's gaze is considered hovering.")]
    [SerializeField] private float gazeAngleThreshold = 8f;

    [Header("Player Camera")]
    [Tooltip("Camera used for gaze detection. Falls back to Camera.main if unset.")]
    [SerializeField] private Camera playerCamera;

    [Header("Timing")]
    [Tooltip("Delay between each revealed character during the typewriter effect (seconds).")]
    [SerializeField] private float typewriterDelay = 0.04f;

    [Tooltip("Seconds the player has to select an answer before the question repeats.")]
    [SerializeField] private float answerTimeLimit = 30f;

    [Tooltip("Delay in seconds before a wrong-answer question is repeated.")]
    [SerializeField] private float wrongAnswerRetryDelay = 1.5f;

    [Header("Behaviour")]
    [Tooltip("When false, a wrong answer fires OnWrongAnswer but the question is NOT retried. " +
             "Use this for narrative branching where death is handled externally.")]
    [SerializeField] private bool autoRetryOnWrong = true;

    [Header("Events")]
    public UnityEvent OnQuestionStarted;
    public UnityEvent OnAnswerSlotsRevealed;
    public UnityEvent<int> OnAnswerChosen;
    public UnityEvent OnCorrectAnswer;
    public UnityEvent OnWrongAnswer;

    private QuestionData _currentQuestion;
    private float _timeRemaining;
    private bool _isAnswering;

    /// <summary>
    /// Public entry point used by <see cref="QuizRunner"/>.
    /// Stops any running question coroutine and starts the new one.
    /// </summary>
    public void StartQuestion(QuestionData data)
    {
        if (data == null)
        {
            Debug.LogWarning("[QuestionManager] StartQuestion called with null QuestionData.");
            return;
        }

        _currentQuestion = data;
        // Stops a pending retry or an unfinished typewriter from the previous question, so only
        // one RunQuestion drives the canvas and timer.
        StopAllCoroutines();
        StartCoroutine(RunQuestion());
    }

    /// <summary>
    /// Gets or sets whether the question is automatically repeated after a wrong answer.
    /// Set to false externally for narrative branching.
    /// </summary>
    public bool AutoRetryOnWrong
    {
        get => autoRetryOnWrong;
        set => autoRetryOnWrong = value;
    }

    /// <summary>
    /// Stops any running question coroutine and hides the question canvas.
    /// Safe to call at any time.
    /// </summary>
    public void ForceHide()
    {
        StopAllCoroutines();
        _isAnswering = false;
        HideAllSlots();
        SetSlotsShaking(false);
        if (questionCanvas != null)
        {
            questionCanvas.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Starts or stops the continuous shake animation on all answer slots.
    /// </summary>
    public void SetSlotsShaking(bool shake)
    {
        foreach (WorldAnswerSlot slot in answerSlots)
        {
            if (slot != null)
            {
                slot.SetShaking(shake);
            }
        }
    }

    /// <summary>Called after a correct answer. Override to add custom side-effects.</summary>
    protected virtual void HandleCorrectAnswer()
    {
        OnCorrectAnswer.Invoke();
    }

    /// <summary>Called after a wrong answer. Override to add custom side-effects.</summary>
    protected virtual void HandleWrongAnswer()
    {
        OnWrongAnswer.Invoke();
    }

    // ------------------------------------------------------------------ coroutines --

    private IEnumerator RunQuestion()
    {
        // Stops Update from counting down or hover-testing while the text types, and unhooks and
        // hides any slots left from a restarted question.
        _isAnswering = false;
        HideAllSlots();

        // Show the question canvas and start the question text
        questionCanvas.gameObject.SetActive(true);
        OnQuestionStarted.Invoke();
        // Waits until every character is shown before any answer slot appears. Empty question text
        // reveals the slots at once.
        yield return StartCoroutine(TypewriterReveal(_currentQuestion.questionText));

        // Reveal the 3-D answer slots and start the countdown
        ShowAnswerSlots();
        OnAnswerSlotsRevealed.Invoke();

        // The timer is reset before answering is re-enabled, because an expired run leaves it at
        // or below zero and Update would fail the question on its next frame.
        _timeRemaining = answerTimeLimit;
        _isAnswering = true;
    }

    private IEnumerator TypewriterReveal(string text)
    {
        // Cleared first so a retry types the question again from the start.
        questionText.text = string.Empty;
        foreach (char c in text)
        {
            questionText.text += c;
            yield return new WaitForSeconds(typewriterDelay);
        }
    }

    // ------------------------------------------------------------------ UI helpers --

    private void ShowAnswerSlots()
    {
        Camera cam = playerCamera != null ? playerCamera : Camera.main;
        // Always shows at least one and at most four slots. The answers array needs at least that
        // many entries.
        int count = Mathf.Clamp(_currentQuestion.answerCount, 1, 4);

        for (int i = 0; i < answerSlots.Length; i++)
        {
            if (answerSlots[i] == null) continue;

            if (i < count)
            {
                // Offsets each slot's shake by 0.7π radians (about 0, 2.2, 4.4 and 6.6), so the
                // slots do not move in unison.
                float shakePhase = i * Mathf.PI * 0.7f;
                answerSlots[i].Setup(_currentQuestion.answers[i], i, cam, shakePhase);
                // Paired with the unsubscribe in HideAllSlots. Without it, each retry would add
                // one more handler to a slot.
                answerSlots[i].OnAnswerConfirmed += OnAnswerSelected;
            }
            else
            {
                answerSlots[i].Hide();
            }
        }
    }

    private void HideAllSlots()
    {
        foreach (WorldAnswerSlot slot in answerSlots)
        {
            if (slot == null) continue;
            // Removing a handler that was never added does nothing, so this is correct on the
            // first call too.
            slot.OnAnswerConfirmed -= OnAnswerSelected;
            slot.Hide();
        }
    }

    // ------------------------------------------------------------------ answer handling --

    private void OnAnswerSelected(int answerIndex)
    {
        // Only the first confirmation per question counts. Later ones, and any that arrive during
        // the typewriter or retry delay, are ignored.
        if (!_isAnswering) return;
        _isAnswering = false;
        HideAllSlots();

        OnAnswerChosen.Invoke(answerIndex);

        if (answerIndex == _currentQuestion.correctAnswerIndex)
        {
            // The canvas must be hidden before the correct-answer event. A QuizRunner listener
            // starts the next question synchronously and re-activates this canvas, so hiding it
            // afterwards would blank the new question.
            questionCanvas.gameObject.SetActive(false);
            HandleCorrectAnswer();
        }
        else
        {
            // After a wrong answer the canvas stays visible. When auto-retry is off, nothing
            // restarts until StartQuestion or ForceHide is called from outside.
            HandleWrongAnswer();
            if (autoRetryOnWrong)
            {
                StartCoroutine(RetryAfterDelay(wrongAnswerRetryDelay));
            }
        }
    }

    private void HandleTimerExpired()
    {
        // Prevents a second expiry from firing on the frames after the first.
        if (!_isAnswering) return;
        _isAnswering = false;
        HideAllSlots();
        HandleWrongAnswer();
        if (autoRetryOnWrong)
        {
            StartCoroutine(RetryAfterDelay(wrongAnswerRetryDelay));
        }
    }

    private IEnumerator RetryAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        StartQuestion(_currentQuestion);
    }

    // ------------------------------------------------------------------ per-frame update --

    private void Update()
    {
        if (!_isAnswering) return;

        _timeRemaining -= Time.deltaTime;
        // Example: with a 30 s limit and 12 s left the bar is 0.4 full. The clamp keeps the fill
        // at 0 when the last frame overshoots below zero.
        float normalized = Mathf.Clamp01(_timeRemaining / answerTimeLimit);

        if (timerFillImage != null)
        {
            timerFillImage.fillAmount = normalized;
        }

        if (timerText != null)
        {
            // Rounds up, so 0.3 s left shows "1" and an overshoot such as -0.01 shows "0".
            timerText.text = Mathf.CeilToInt(_timeRemaining).ToString();
        }

        // Checked after the UI update so the expiry frame shows an empty bar and "0".
        if (_timeRemaining <= 0f)
        {
            HandleTimerExpired();
            return;
        }

        Camera cam = playerCamera != null ? playerCamera : Camera.main;
        // Without a camera the countdown still runs, but nothing can be hovered.
        if (cam == null) return;

        WorldAnswerSlot hovered = null;
        // Starting at the threshold means a slot counts only if it is strictly inside the cone. If
        // several are inside, the one closest to the view direction wins.
        float bestAngle = gazeAngleThreshold;

        foreach (WorldAnswerSlot slot in answerSlots)
        {
            if (slot == null || !slot.gameObject.activeSelf) continue;
            Vector3 toSlot = (slot.transform.position - cam.transform.position).normalized;
            float angle = Vector3.Angle(cam.transform.forward, toSlot);
            if (angle < bestAngle)
            {
                bestAngle = angle;
                hovered = slot;
            }
        }

        // A separate pass clears hover on every other active slot each frame, so at most one slot
        // is hovered.
        foreach (WorldAnswerSlot slot in answerSlots)
        {
            if (slot == null || !slot.gameObject.activeSelf) continue;
            slot.SetHovered(slot == hovered);
        }
    }
}
