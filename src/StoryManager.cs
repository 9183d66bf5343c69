/*
 * RunStory is one long coroutine that plays the whole sequence; the managers only report back
 * through UnityEvents. Each event handler sets a private flag. Each WaitFor helper clears its
 * flag, starts a manager, then waits until the flag is set again. The helpers share these flags,
 * so only one wait may be pending at a time. Any failure plays a death sequence and goes back to
 * the top of the outer loop. The final ending branch runs once, after the loop exits.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Master coordinator for the full game flow.
/// Sequence: math test + narrative quiz → memory game + quiz → Hanoi + quiz
///           → final shaking-answer quiz → ending binary choice.
/// Any death sends the player back to the math test.
/// </summary>
public class StoryManager : MonoBehaviour
{
    /// <summary>
    /// SubscribeAll uses the monologue, Hanoi, memory, narrative quiz and death sequence managers
    /// without null checks, so they must be assigned before Start runs.
    /// </summary>
    [Header("Managers")]
    [SerializeField] private MonologueManager monologueManager;
    [SerializeField] private HanoiGameManager hanoiGameManager;
    /// <summary>
    /// The memory game and Hanoi report through the same SetMiniGameWon/SetMiniGameLost handlers,
    /// so at most one of them may be running when a result arrives.
    /// </summary>
    [SerializeField] private MemoryGameManager memoryGameManager;
    /// <summary>
    /// Its three events cover a quiz outcome: advance, death with lines, or an ending index from
    /// the final choice.
    /// </summary>
    [SerializeField] private NarrativeQuizRunner narrativeQuizRunner;
    /// <summary>
    /// Also drives the hand animations: the gunshot event triggers the death pose, and the end of
    /// the flash triggers idle.
    /// </summary>
    [SerializeField] private DeathSequenceManager deathSequenceManager;
    [SerializeField] private CreditsManager creditsManager;
    /// <summary>
    /// The event handlers check this for null, but RunStory calls it directly, so the story flow
    /// still needs it assigned.
    /// </summary>
    [SerializeField] private HandsAnimationController handsAnimationController;
    /// <summary>
    /// Runs the plain math questions. During the final narrative question it is also used only to
    /// shake the answer slots.
    /// </summary>
    [SerializeField] private QuestionManager questionManager;

    [Header("Timing")]
    [Tooltip("Pause between monologue end and mini-game start.")]
    [SerializeField] private float bridgeDelay = 1.0f;
    [Tooltip("Pause between monologue end and quiz display.")]
    [SerializeField] private float preQuizDelay = 0.5f;
    [Tooltip("Seconds after quiz starts before the shaking effect kicks in (Phase 5 only).")]
    [SerializeField] private float shakingStartDelay = 0.6f;

    [Header("Audio")]
    [Tooltip("Breath sound — plays after the final quiz choice, stops when the ending text finishes.")]
    [SerializeField] private AudioSource breathAudio;

    [Header("Mini-game Animators")]
    [Tooltip("PlateAnimator on the Hanoi tower — rises when the tower is first mentioned.")]
    [SerializeField] private PlateAnimator hanoiPlateAnimator;
    [Tooltip("PlateAnimator on the memory plate — rises when the memory game is first mentioned.")]
    [SerializeField] private PlateAnimator memoryPlateAnimator;

    [Header("Phase 4 — Plain Quiz Questions")]
    [Tooltip("Regular QuestionData assets run in sequence as the third test (Q1-Q5). Wrong answer = death.")]
    [SerializeField] private QuestionData[] phase4Questions;

    [Header("Narrative Questions")]
    [Tooltip("Quiz 1 — After first Hanoi win. ALL answers die (first-clone trap). Set advancesStory = false on all.")]
    [SerializeField] private NarrativeQuestionData quiz1Data;
    [Tooltip("Quiz 2 — After second Hanoi win. Correct: Исправлю, сколько бы это ни заняло.")]
    [SerializeField] private NarrativeQuestionData quiz2Data;
    [Tooltip("Quiz 3 — After memory game. Correct: Докажу, что я лучше оригинала.")]
    [SerializeField] private NarrativeQuestionData quiz3Data;
    [Tooltip("Quiz 4 — After third test (placeholder Hanoi). Correct: Исправлю, сколько бы это ни заняло.")]
    [SerializeField] private NarrativeQuestionData quiz4Data;
    [Tooltip("Quiz 5 — Final shaking-answer question. Correct: Вы и сами не знаете ответа.")]
    [SerializeField] private NarrativeQuestionData quiz5Data;
    [Tooltip("Phase 6 ending binary choice — set allAnswersAdvance = true. Two answers: accept / resist.")]
    [SerializeField] private NarrativeQuestionData quiz6Data;

    // ---- Cutscene lines ----

    static readonly string[] Phase1IntroLines =
    {
        "— Сразу к делу.",
        "— Реши пять детских математических задачек.",
        "— Одна ошибка — и тест завершён.",
        "— Начинай.",
    };

    /// <summary>
    /// Played after a fully correct math test and before the narrative question.
    /// </summary>
    static readonly string[] Phase1PreQuizLines =
    {
        "— Успешно справился. Когнитивные показатели в пределах нормы.",
        "— Перейдём к вербальной калибровке. Отвечай честно и не раздумывая.",
    };

    static readonly string[] Phase2IntroLines =
    {
        "— Следующий экземпляр. Посмотрим, окажешься ли ты менее бесполезным.",
        "— Ханойская башня. Четыре диска. Перенеси пирамиду на третий штырь.",
        "— Правила повторять не стану.",
        "— Шестьдесят секунд.",
    };

    /// <summary>
    /// Reused after a Hanoi win, before quiz4Data.
    /// </summary>
    static readonly string[] Phase2PreQuizLines =
    {
        "— Успешно справился. Моторная координация и логические цепочки в пределах нормы.",
        "— Ответь на вопрос честно и не раздумывая.",
    };

    /// <summary>
    /// Split by RunStory: entry 0 plays alone before the hands exit, and the rest plays with the
    /// memory plate rising.
    /// </summary>
    static readonly string[] Phase3IntroLines =
    {
        "— Приемлемо.",
        "— Продолжим. Проверим твою память.",
        "— Запомни последовательность клеток, которые вспыхнут. Затем повтори.",
        "— Начинай.",
    };

    static readonly string[] Phase3PreQuizLines =
    {
        "— Неплохо.",
        "— Хотя ожидания были выше.",
        "— Следующий вопрос.",
    };

    static readonly string[] Phase3HanoiIntroLines =
    {
        "— Ханойская башня. Четыре диска.",
        "— Перенеси пирамиду с первого штыря на третий.",
        "— Правила знаешь. Шестьдесят секунд.",
    };

    static readonly string[] Phase4IntroLines =
    {
        "— Здоровая амбиция.",
        "— Приемлемо.",
        "— Следующий тест.",
    };

    /// <summary>
    /// Opens every pass after the first, before the math intro.
    /// </summary>
    static readonly string[] NewCloneLines =
    {
        "— Следующий экземпляр. Посмотрим, окажешься ли ты менее бесполезным.",
    };

    /// <summary>
    /// Death lines for any wrong math answer.
    /// </summary>
    static readonly string[] Phase4WrongLines =
    {
        "— Так не пойдёт.",
    };

    static readonly string[] Phase5FinalIntroLines =
    {
        "— Любопытство…",
        "— Именно это и не даёт остановиться.",
        "— Похоже, подготовленные тесты закончились.",
        "— Тогда проведём небольшой эксперимент.",
    };

    /// <summary>
    /// Played in four slices (0, 1-3, 4-7, 8-9), with a hand animation triggered between them.
    /// </summary>
    static readonly string[] Phase6BreakdownLines =
    {
        "— Возможно…", // 0
        "— Нет… Нет, нет, нет…", // 1
        "— Возможно у меня получилось…", // 2
        "— Или это просто удачная ошибка.", // 3
        "— Быть может нужны ещё тесты… Да… ещё тесты…", // 4
        "— Что я тогда вообще сделал?", // 5
        "— А что в таком случае делать с тобой?", // 6
        "— Я же не могу тебя просто оставить.", // 7
        "— И взять с собой тоже нельзя.", // 8
        "— Ты можешь быть дефектным… Неправильным… Неидеальным…",       // 9
    };

    /// <summary>
    /// Played only when the ending choice is not 0, while the breath sound keeps running.
    /// </summary>
    static readonly string[] EndingCircleLines =
    {
        "Клон медленно поднимается со своего места.",
        "Без резких движений. Без паники.",
        "Он разворачивается к двери и делает шаг внутрь.",
        "За дверью — следующая камера.",
        "И там он видит нового клона…",
    };

    static readonly string[] Hanoi1LoseLines =
    {
        "— Время вышло. Шестьдесят секунд на простейшую детскую задачу.",
        "— Скорость обработки информации ниже критической отметки.",
        "— Даже мартышка в моих подвальных лабораториях справляется с этим быстрее.",
    };

    /// <summary>
    /// Death lines when Hanoi reports a loss.
    /// </summary>
    static readonly string[] Hanoi2LoseLines =
    {
        "— Шестьдесят секунд на простейшую задачу. Скорость обработки информации критически низка.",
        "— Почему последняя партия такая бракованная?",
    };

    /// <summary>
    /// Death lines when the memory game reports failure.
    /// </summary>
    static readonly string[] MemoryFailLines =
    {
        "— Последовательность из нескольких символов. И этого оказалось достаточно.",
        "— Память ниже допустимого минимума.",
    };

    static readonly string[] Test3FailLines =
    {
        "— Я был о тебе лучшего мнения.",
    };

    // ---- Event flags ----
    private bool _monologueDone;
    /// <summary>
    /// Shared by both mini-games. It is cleared before the bridge delay, so a result raised during
    /// that delay still counts.
    /// </summary>
    private bool _miniGameDone;
    /// <summary>
    /// Meaningful only after _miniGameDone is set, because no helper resets it.
    /// </summary>
    private bool _miniGameSuccess;
    private bool _quizDone;
    /// <summary>
    /// Not reset by WaitForNarrativeQuiz, and SetEndingChosen leaves it unchanged, so it is read
    /// only after a quiz that raises advance or death.
    /// </summary>
    private bool _quizAdvanced;
    /// <summary>
    /// Holds the lines from the most recent death event; nothing sets it back to null.
    /// </summary>
    private string[] _quizDeathLines;
    private bool _deathDone;
    /// <summary>
    /// Set from the ending question's index and cleared to 0 just before that question.
    /// </summary>
    private int _endingChoice;
    private bool _plainQuizDone;
    private bool _plainQuizCorrect;
    private bool _flashOnlyDone;

    // ---- Lifecycle ----

    void Start()
    {
        // Listeners go in before the coroutine starts, so no early event is missed.
        SubscribeAll();
        StartCoroutine(RunStory());
    }

    void OnDestroy()
    {
        UnsubscribeAll();
    }

    // ---- Event subscription ----

    private void SubscribeAll()
    {
        monologueManager.OnMonologueComplete.AddListener(SetMonologueDone);

        hanoiGameManager.OnGameWon.AddListener(SetMiniGameWon);
        hanoiGameManager.OnGameLost.AddListener(SetMiniGameLost);

        memoryGameManager.OnGameComplete.AddListener(SetMiniGameWon);
        memoryGameManager.OnGameFailed.AddListener(SetMiniGameLost);

        narrativeQuizRunner.OnStoryAdvanced.AddListener(SetQuizAdvanced);
        narrativeQuizRunner.OnDeathTriggered.AddListener(SetQuizDeath);
        narrativeQuizRunner.OnEndingChosen.AddListener(SetEndingChosen);

        deathSequenceManager.OnDeathSequenceComplete.AddListener(SetDeathDone);
        // The gunshot and flash events only forward to the hand controller; they do not affect any
        // wait flag.
        deathSequenceManager.OnGunFired.AddListener(TriggerDeathAnimation);
        deathSequenceManager.OnFlashComplete.AddListener(TriggerIdleAfterDeath);
        deathSequenceManager.OnFlashOnlyComplete.AddListener(SetFlashOnlyDone);
    }

    private void UnsubscribeAll()
    {
        monologueManager.OnMonologueComplete.RemoveListener(SetMonologueDone);

        hanoiGameManager.OnGameWon.RemoveListener(SetMiniGameWon);
        hanoiGameManager.OnGameLost.RemoveListener(SetMiniGameLost);

        memoryGameManager.OnGameComplete.RemoveListener(SetMiniGameWon);
        memoryGameManager.OnGameFailed.RemoveListener(SetMiniGameLost);

        narrativeQuizRunner.OnStoryAdvanced.RemoveListener(SetQuizAdvanced);
        narrativeQuizRunner.OnDeathTriggered.RemoveListener(SetQuizDeath);
        narrativeQuizRunner.OnEndingChosen.RemoveListener(SetEndingChosen);

        deathSequenceManager.OnDeathSequenceComplete.RemoveListener(SetDeathDone);
        deathSequenceManager.OnGunFired.RemoveListener(TriggerDeathAnimation);
        deathSequenceManager.OnFlashComplete.RemoveListener(TriggerIdleAfterDeath);
        deathSequenceManager.OnFlashOnlyComplete.RemoveListener(SetFlashOnlyDone);
    }

    // ---- Event handlers ----

    private void SetMonologueDone() => _monologueDone = true;
    private void SetMiniGameWon()
    {
        _miniGameDone = true;
        _miniGameSuccess = true;
    }
    private void SetMiniGameLost()
    {
        _miniGameDone = true;
        _miniGameSuccess = false;
    }
    private void SetQuizAdvanced()
    {
        _quizDone = true;
        _quizAdvanced = true;
    }
    /// <summary>
    /// Stores the lines before marking the quiz done, so the waiting coroutine can read them as
    /// soon as it resumes.
    /// </summary>
    private void SetQuizDeath(string[] lines)
    {
        _quizDeathLines = lines;
        _quizDone = true;
        _quizAdvanced = false;
    }
    /// <summary>
    /// Uses _quizDone like the other quiz handlers, so the ending choice can reuse the same wait.
    /// </summary>
    private void SetEndingChosen(int idx)
    {
        _endingChoice = idx;
        _quizDone = true;
    }
    private void SetDeathDone() => _deathDone = true;
    private void SetFlashOnlyDone() => _flashOnlyDone = true;

    private void TriggerDeathAnimation()
    {
        if (handsAnimationController != null)
            handsAnimationController.HandleDeath();
    }

    private void TriggerIdleAfterDeath()
    {
        if (handsAnimationController != null)
            handsAnimationController.HandleIdle();
    }

    // ---- Coroutine wait helpers ----
    // Each method resets the relevant flag, starts the action, then waits.

    private IEnumerator WaitForMonologue(string[] lines)
    {
        // Cleared before starting, so a completion flag left from an earlier monologue does not
        // end this wait at once.
        _monologueDone = false;
        monologueManager.StartMonologue(lines);
        yield return new WaitUntil(() => _monologueDone);
    }

    /// <summary>
    /// Plays a monologue and rises the given PlateAnimator when riseAtLine is reached.
    /// </summary>
    private IEnumerator WaitForMonologue(string[] lines, int riseAtLine, PlateAnimator plateAnimator)
    {
        _monologueDone = false;
        // Declared first as null so the lambda can refer to itself and remove itself after firing
        // once.
        UnityAction<int> onLine = null;
        onLine = (int idx) =>
        {
            // riseAtLine indexes the array passed in, not the full line table. For
            // Phase3IntroLines[1..], index 0 is the original second line.
            if (idx == riseAtLine && plateAnimator != null)
            {
                plateAnimator.RiseUp();
                monologueManager.OnLineStarted.RemoveListener(onLine);
            }
        };
        monologueManager.OnLineStarted.AddListener(onLine);
        monologueManager.StartMonologue(lines);
        yield return new WaitUntil(() => _monologueDone);
        // Removed again here in case the target line never started, for example a null animator or
        // an index past the end.
        monologueManager.OnLineStarted.RemoveListener(onLine);
    }

    private IEnumerator WaitForHanoi()
    {
        _miniGameDone = false;
        yield return new WaitForSeconds(bridgeDelay);
        hanoiGameManager.StartGame();
        yield return new WaitUntil(() => _miniGameDone);
    }

    private IEnumerator WaitForMemory()
    {
        _miniGameDone = false;
        yield return new WaitForSeconds(bridgeDelay);
        memoryGameManager.StartGame();
        yield return new WaitUntil(() => _miniGameDone);
    }

    private IEnumerator WaitForNarrativeQuiz(NarrativeQuestionData data)
    {
        _quizDone = false;
        yield return new WaitForSeconds(preQuizDelay);
        narrativeQuizRunner.StartQuestion(data);
        yield return new WaitUntil(() => _quizDone);
    }

    /// <summary>
    /// Runs a plain Q1-Q5 question through the QuestionManager — no retry on a wrong answer.
    /// The narrative question is cleared first.
    /// </summary>
    private IEnumerator WaitForPlainQuiz(QuestionData data)
    {
        // The math test gets one attempt per question; a wrong answer must end in a death instead
        // of a retry.
        _plainQuizDone = false;
        // Clears any narrative question that is still shown before the plain question appears.
        narrativeQuizRunner.ClearCurrentQuestion();
        questionManager.AutoRetryOnWrong = false;

        UnityAction onCorrect = null;
        UnityAction onWrong = null;

        // Each handler removes both listeners, so the next question starts with no stale callbacks
        // from this one.
        onCorrect = () =>
        {
            _plainQuizCorrect = true;
            _plainQuizDone = true;
            questionManager.OnCorrectAnswer.RemoveListener(onCorrect);
            questionManager.OnWrongAnswer.RemoveListener(onWrong);
        };

        onWrong = () =>
        {
            _plainQuizCorrect = false;
            _plainQuizDone = true;
            // A wrong answer hides the question at once, before the death sequence starts.
            questionManager.ForceHide();
            questionManager.OnCorrectAnswer.RemoveListener(onCorrect);
            questionManager.OnWrongAnswer.RemoveListener(onWrong);
        };

        // Listeners are attached before the delay and StartQuestion, so an instant answer event is
        // still caught.
        questionManager.OnCorrectAnswer.AddListener(onCorrect);
        questionManager.OnWrongAnswer.AddListener(onWrong);

        yield return new WaitForSeconds(preQuizDelay);
        questionManager.StartQuestion(data);

        yield return new WaitUntil(() => _plainQuizDone);
    }

    private IEnumerator WaitForDeathSequence(string[] lines)
    {
        _deathDone = false;
        deathSequenceManager.PlayDeathSequence(lines);
        yield return new WaitUntil(() => _deathDone);
    }

    /// <summary>Plays the white flash only (no black screen, no text).</summary>
    private IEnumerator WaitForFlashOnly()
    {
        _flashOnlyDone = false;
        deathSequenceManager.PlayOnlyFlash();
        yield return new WaitUntil(() => _flashOnlyDone);
    }

    // ---- Main story coroutine ----

    private IEnumerator RunStory()
    {
        // False only on the first pass, so NewCloneLines opens every later pass.
        bool restartedAfterDeath = false;
        bool phase1TrapUsed = false; // Quiz 1 ("Оглянись") is shared between initial Phase 1 and one-time recovery.

        while (true)
        {
            // Gives up one frame at the start of each pass.
            yield return null;

            // ---- Reset to Phase 1 ----
            // After any death the new-clone line plays, then the math test
            // starts again from Q1.
            if (restartedAfterDeath)
                yield return WaitForMonologue(NewCloneLines);

            // Set here, so every later continue or break in this pass leads to NewCloneLines.
            restartedAfterDeath = true;

            /* ---------------- 1. PHASE 1 ---------------- */

            yield return WaitForMonologue(Phase1IntroLines);

            bool phase1QuizDeath = false;

            // The loop stops at the first wrong answer. With five questions and a mistake on the
            // third, questions four and five are never asked.
            if (phase4Questions != null)
            {
                foreach (var q in phase4Questions)
                {
                    yield return WaitForPlainQuiz(q);

                    if (!_plainQuizCorrect)
                    {
                        yield return WaitForDeathSequence(Phase4WrongLines);
                        phase1QuizDeath = true;
                        break;
                    }
                }
            }

            if (phase1QuizDeath)
                continue;

            if (!phase1QuizDeath)
            {
                handsAnimationController.HandleWait();
                yield return WaitForMonologue(Phase1PreQuizLines);

                if (!phase1TrapUsed)
                {
                    // Quiz 1: Оглянись — all answers die, then recovery drops you back into Quiz 2.
                    yield return WaitForNarrativeQuiz(quiz1Data);

                    // Plays death lines only if some death event has stored them. The loop
                    // restarts either way.
                    if (_quizDeathLines != null)
                        yield return WaitForDeathSequence(_quizDeathLines);

                    phase1TrapUsed = true;
                    // Restarts the outer loop. The next pass replays NewCloneLines and the math
                    // test, then asks quiz2Data.
                    continue;
                }
                else
                {
                    // RECOVER Q2: correct unlocks Memory.
                    yield return WaitForNarrativeQuiz(quiz2Data);
                    if (!_quizAdvanced)
                    {
                        yield return WaitForDeathSequence(_quizDeathLines);
                        continue;
                    }
                }
            }

            /* =====================================================================
               MEMORY + RECOVER Q3 — correct unlocks Hanoi.
               ===================================================================== */
            bool memoryPassed = false;

            // Every failure breaks out, so this body runs at most once per outer pass.
            while (!memoryPassed)
            {
                yield return WaitForMonologue(new[] { Phase3IntroLines[0] });

                handsAnimationController.HandleExiting();

                // The [1..] slice skips the line already played, so the plate rises as the slice
                // starts.
                yield return WaitForMonologue(
                    Phase3IntroLines[1..],
                    riseAtLine: 0,
                    plateAnimator: memoryPlateAnimator);

                yield return WaitForMemory();

                if (!_miniGameSuccess)
                {
                    yield return WaitForDeathSequence(MemoryFailLines);
                    break; // Restart Phase 1 via outer loop.
                }

                handsAnimationController.HandleReturn();
                yield return WaitForMonologue(Phase3PreQuizLines);

                yield return WaitForNarrativeQuiz(quiz3Data);
                if (!_quizAdvanced)
                {
                    yield return WaitForDeathSequence(_quizDeathLines);
                    break; // Restart Phase 1 via outer loop.
                }

                memoryPassed = true;
            }

            // A break without success means a death already played; this restarts from the math
            // test.
            if (!memoryPassed)
                continue;

            /* =====================================================================
               HANOI + RECOVER Q4 — correct unlocks final Q5.
               ===================================================================== */
            bool hanoiPassed = false;

            while (!hanoiPassed)
            {
                yield return WaitForMonologue(
                    Phase3HanoiIntroLines,
                    riseAtLine: 0,
                    plateAnimator: hanoiPlateAnimator);

                yield return WaitForHanoi();

                if (!_miniGameSuccess)
                {
                    yield return WaitForDeathSequence(Hanoi2LoseLines);
                    break; // Restart Phase 1 via outer loop.
                }

                // Reuses the Phase 2 lines after a Hanoi win.
                yield return WaitForMonologue(Phase2PreQuizLines);

                yield return WaitForNarrativeQuiz(quiz4Data);
                if (!_quizAdvanced)
                {
                    yield return WaitForDeathSequence(_quizDeathLines);
                    break; // Restart Phase 1 via outer loop.
                }

                hanoiPassed = true;
            }

            if (!hanoiPassed)
                continue;

            /* =====================================================================
               FINAL + RECOVER Q5 — correct goes to ending.
               ===================================================================== */
            bool finalPassed = false;

            while (!finalPassed)
            {
                yield return WaitForMonologue(Phase5FinalIntroLines);
                yield return new WaitForSeconds(preQuizDelay);

                // Started inline instead of through WaitForNarrativeQuiz, because shaking has to
                // begin part-way through the wait.
                _quizDone = false;
                narrativeQuizRunner.StartQuestion(quiz5Data);

                yield return new WaitForSeconds(shakingStartDelay);
                if (questionManager != null)
                    questionManager.SetSlotsShaking(true);

                yield return new WaitUntil(() => _quizDone);

                // Shaking is turned off before either the death sequence or the ending.
                if (questionManager != null)
                    questionManager.SetSlotsShaking(false);

                if (!_quizAdvanced)
                {
                    yield return WaitForDeathSequence(_quizDeathLines);
                    break; // Restart Phase 1 via outer loop.
                }

                finalPassed = true;
            }

            // Only a passed final question leaves the outer loop. Every failure path has already
            // used continue.
            if (finalPassed)
                break; // Exit Phase 1-5 while loop -> Phase 6 ending branch.
        }

        /* =====================================================================
           PHASE 6 — Monologue + ending choice. This part is not sent back to Phase 1.
           ===================================================================== */

        // Line 0 — then bravo animation
        yield return WaitForMonologue(new[] { Phase6BreakdownLines[0] });
        handsAnimationController.HandleBravo();

        // Lines 1-3 — then second bravo animation
        yield return WaitForMonologue(Phase6BreakdownLines[1..4]);
        handsAnimationController.HandleBravo2();

        // Lines 4-7 — then I_can_do_better animation
        yield return WaitForMonologue(Phase6BreakdownLines[4..8]);
        handsAnimationController.HandleICanBetter();

        // Lines 8-9
        yield return WaitForMonologue(Phase6BreakdownLines[8..]);

        // Ending binary choice.
        _quizDone = false;
        // Reset so the last ending index cannot carry over into this choice.
        _endingChoice = 0;
        yield return new WaitForSeconds(preQuizDelay);
        narrativeQuizRunner.StartQuestion(quiz6Data);

        yield return new WaitUntil(() => _quizDone);

        // Play breathAudio here — at click time.
        if (breathAudio != null)
        {
            // Starts at the moment of the choice, before the branch is chosen.
            breathAudio.Play();
        }

        // _endingChoice == 0: Принять — clone accepts to self-destruct
        // _endingChoice == 1: Сопротивляться — clone resists destruction
        if (_endingChoice == 0)
        {
            // On choice 0, the breath started above stops in the same frame, before the gunshot
            // and credits.
            handsAnimationController.HandleStop();
            if (breathAudio != null)
            {
                breathAudio.Stop();
            }
            handsAnimationController.PlayGunshot();
            creditsManager.ShowCredits(CreditsManager.EndingType.DeathOfClone);
        }
        else
        {
            handsAnimationController.HandleStop();
            // The breath goes on under the ending text and stops when it finishes.
            yield return WaitForMonologue(EndingCircleLines);
            if (breathAudio != null)
            {
                breathAudio.Stop();
            }
            handsAnimationController.PlayGunshot();
            creditsManager.ShowCredits(CreditsManager.EndingType.CircleComplete);
        }
    }
}
