/*
 * Plays the database's questions in array order through the question manager. Start subscribes to
 * the correct-answer event and starts the first question. Each correct answer starts the next one,
 * and after the last it raises the completion event. Wrong answers never advance the index.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Iterates through the questions in a <see cref="QuizDatabase"/> one by one,
/// advancing to the next question each time a question is answered correctly.
/// </summary>
public class QuizRunner : MonoBehaviour
{
    [SerializeField] private QuestionManager questionManager;

    [Tooltip("Single database asset containing all questions in order.")]
    [SerializeField] private QuizDatabase quizDatabase;

    [Header("Events")]
    public UnityEvent OnAllQuestionsCompleted;

    private int _currentIndex;

    private void Start()
    {
        // A missing or empty database leaves the runner idle and unsubscribed, so completion never
        // fires.
        if (quizDatabase == null || quizDatabase.questions == null || quizDatabase.questions.Length == 0)
        {
            Debug.LogWarning("[QuizRunner] No QuizDatabase or questions assigned.");
            return;
        }

        _currentIndex = 0;
        // Subscribing before the first start ensures that question's correct answer advances.
        questionManager.OnCorrectAnswer.AddListener(AdvanceToNext);
        questionManager.StartQuestion(quizDatabase.questions[_currentIndex]);
    }

    private void OnDestroy()
    {
        if (questionManager != null)
        {
            questionManager.OnCorrectAnswer.RemoveListener(AdvanceToNext);
        }
    }

    private void AdvanceToNext()
    {
        _currentIndex++;

        // With 3 questions, the third correct answer makes the index 3, which fails this check and
        // fires completion.
        if (_currentIndex < quizDatabase.questions.Length)
        {
            questionManager.StartQuestion(quizDatabase.questions[_currentIndex]);
        }
        else
        {
            OnAllQuestionsCompleted.Invoke();
            Debug.Log("[QuizRunner] All questions completed.");
        }
    }
}
