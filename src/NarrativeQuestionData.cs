using UnityEngine;

/// <summary>
/// A story question: each answer either moves the story on or kills the clone, and the ending
/// choice lets every answer through with its index. The right/wrong index of the base class is not
/// used by <see cref="NarrativeQuizRunner"/>.
/// Create one via Assets &gt; Create &gt; Quiz &gt; NarrativeQuestionData.
/// </summary>
[CreateAssetMenu(fileName = "NarrativeQuestionData", menuName = "Quiz/NarrativeQuestionData")]
public class NarrativeQuestionData : QuestionData
{
    [Tooltip("One entry per answer: true advances the story, false plays the death sequence.")]
    public bool[] advancesStory = new bool[4];

    [Tooltip("Ending choice: every answer advances and its index picks the ending.")]
    public bool allAnswersAdvance;

    [Tooltip("The scientist's lines played by the death sequence when an answer kills.")]
    public string[] deathLines;
}
