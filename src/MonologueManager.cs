using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Speaks the scientist's cutscene lines one after another on its canvas, each typed out like the
/// death dialog and held for a pause.
/// </summary>
public class MonologueManager : MonoBehaviour
{
    [Header("UI")]
    [Tooltip("Canvas shown while a monologue plays.")]
    [SerializeField] private Canvas monologueCanvas;
    [Tooltip("TMP text that shows the current line.")]
    [SerializeField] private TextMeshProUGUI monologueText;

    [Header("Timing")]
    [Tooltip("Delay between each revealed character in the typewriter effect (seconds).")]
    [SerializeField] private float typewriterDelay = 0.04f;
    [Tooltip("Pause after the full line is revealed, before moving to the next (seconds).")]
    [SerializeField] private float linePause = 1.5f;

    [Header("Events")]
    public UnityEvent<int> OnLineStarted;
    public UnityEvent OnMonologueComplete;

    /// <summary>Plays the lines; a monologue still running is dropped without completing.</summary>
    public void StartMonologue(string[] lines)
    {
        StopAllCoroutines();
        StartCoroutine(RunMonologue(lines));
    }

    private IEnumerator RunMonologue(string[] lines)
    {
        monologueCanvas.gameObject.SetActive(true);

        for (int i = 0; i < lines.Length; i++)
        {
            monologueText.text = string.Empty;
            // Raised before the first character, so a plate named on this line rises as it starts.
            OnLineStarted.Invoke(i);
            foreach (char c in lines[i])
            {
                monologueText.text += c;
                yield return new WaitForSeconds(typewriterDelay);
            }
            yield return new WaitForSeconds(linePause);
        }

        monologueCanvas.gameObject.SetActive(false);
        OnMonologueComplete.Invoke();
    }
}
