using UnityEngine;

/// <summary>
/// One quiz question shown by <see cref="QuestionManager"/>: the text typed out on the question
/// canvas and the answers revealed on the world-space answer slots.
/// Create one via Assets &gt; Create &gt; Quiz &gt; QuestionData.
/// </summary>
[CreateAssetMenu(fileName = "QuestionData", menuName = "Quiz/QuestionData")]
public class QuestionData : ScriptableObject
{
    [Tooltip("Question text revealed with the typewriter effect.")]
    [TextArea(2, 5)]
    public string questionText;

    [Tooltip("Answer texts in slot order. Needs at least answerCount entries.")]
    public string[] answers = new string[4];

    [Tooltip("How many answers are shown (1–4).")]
    public int answerCount = 4;

    [Tooltip("Index into answers of the right answer.")]
    public int correctAnswerIndex;
}
