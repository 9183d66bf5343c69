/*
 * Exposes public methods that activate the second- or third-phase quiz GameObject when it is
 * assigned and that quit the application; a missing reference makes a phase call do nothing.
 */
using UnityEngine;

public class GameController : MonoBehaviour
{
    [Tooltip("The QuizRunner2 GameObject (initially disabled). Activated after the Tower of Hanoi is won.")]
    [SerializeField] private GameObject quizRunner2;
    [Tooltip("The QuizRunner3 GameObject (initially disabled). Activated after the Memory Game completes.")]
    [SerializeField] private GameObject quizRunner3;

    public void StartPhase2()
    {
        if (quizRunner2 != null)
            quizRunner2.SetActive(true);
    }

    public void StartPhase3()
    {
        if (quizRunner3 != null)
            quizRunner3.SetActive(true);
    }

    public void StopGame()
    {
        Application.Quit();
    }
}
