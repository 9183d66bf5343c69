using UnityEngine;

/// <summary>
/// A ScriptableObject that holds an ordered collection of quiz questions played via QuizRunner.
/// Create instances via Assets › Create › Who-am-I › Quiz Database.
/// </summary>
[CreateAssetMenu(fileName = "QuizDatabase", menuName = "Who-am-I/Quiz Database")]
public class QuizDatabase : ScriptableObject
{
    /// <summary>
    /// Array order is play order. QuizRunner moves to the next entry only after a correct answer.
    /// </summary>
    [Tooltip("All questions played in sequence.")]
    public QuestionData[] questions;
}
