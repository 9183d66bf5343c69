using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Asks a <see cref="NarrativeQuestionData"/> through the scene's <see cref="QuestionManager"/>
/// and turns the answer into exactly one story outcome: advance, death or the ending choice.
/// </summary>
public class NarrativeQuizRunner : MonoBehaviour
{
    [Tooltip("The QuestionManager that shows the question; StoryManager asks plain questions on it too.")]
    [SerializeField] private QuestionManager questionManager;

    [Header("Events")]
    public UnityEvent OnStoryAdvanced;
    public UnityEvent<string[]> OnDeathTriggered;
    public UnityEvent<int> OnEndingChosen;

    private NarrativeQuestionData _currentQuestion;

    private void OnEnable()
    {
        questionManager.OnAnswerChosen.AddListener(HandleAnswerChosen);
        questionManager.OnWrongAnswer.AddListener(HandleWrongAnswer);
    }

    private void OnDisable()
    {
        questionManager.OnAnswerChosen.RemoveListener(HandleAnswerChosen);
        questionManager.OnWrongAnswer.RemoveListener(HandleWrongAnswer);
    }

    public void StartQuestion(NarrativeQuestionData data)
    {
        _currentQuestion = data;
        // The story decides what a killing answer does, so the question must not repeat itself.
        questionManager.AutoRetryOnWrong = false;
        questionManager.StartQuestion(data);
    }

    /// <summary>
    /// Plain questions share the QuestionManager; with no question current their answers are
    /// ignored here.
    /// </summary>
    public void ClearCurrentQuestion()
    {
        _currentQuestion = null;
    }

    private void HandleAnswerChosen(int index)
    {
        if (_currentQuestion == null) return;
        NarrativeQuestionData data = _currentQuestion;
        // Cleared first, so the OnWrongAnswer that follows a killing answer is not taken for a
        // time-out.
        _currentQuestion = null;
        questionManager.ForceHide();

        if (data.allAnswersAdvance)
            OnEndingChosen.Invoke(index);
        else if (data.advancesStory[index])
            OnStoryAdvanced.Invoke();
        else
            OnDeathTriggered.Invoke(data.deathLines);
    }

    /// <summary>
    /// A question still current here was never answered: its time ran out. That counts as a death,
    /// so the story never waits forever.
    /// </summary>
    private void HandleWrongAnswer()
    {
        if (_currentQuestion == null) return;
        string[] lines = _currentQuestion.deathLines;
        _currentQuestion = null;
        questionManager.ForceHide();
        OnDeathTriggered.Invoke(lines);
    }
}
