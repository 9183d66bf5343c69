/*
 * Tests the gaze-answered quiz. A camera at the origin faces four answer slots at z = 4, and a
 * slot is chosen by turning the camera toward it and holding. QuestionManager runs single
 * questions with a 3 s limit and a 0.5 s retry delay, and QuizRunner and NarrativeQuizRunner drive
 * it from question lists or story data. Every manager event goes to _log, so the tests compare
 * exact sequences.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class QuizTests : EngineTest
{
    private readonly Camera _camera;
    private readonly Canvas _canvas;
    private readonly TextMeshProUGUI _text;
    private readonly TextMeshProUGUI _timer;
    private readonly Image _fill;
    private readonly WorldAnswerSlot[] _slots = new WorldAnswerSlot[4];
    private readonly QuestionManager _manager;
    private readonly List<string> _log = new List<string>();

    public QuizTests()
    {
        _camera = MainCamera(Vector3.zero, new Vector3(0f, 0f, 4f));
        _canvas = Create<Canvas>("QuestionCanvas");
        _canvas.gameObject.SetActive(false);
        _text = Create<TextMeshProUGUI>("Question");
        _timer = Create<TextMeshProUGUI>("Timer");
        _fill = Create<Image>("TimerFill");
        for (int i = 0; i < _slots.Length; i++)
        {
            // Slot i sits at x = 2i - 3, that is -3, -1, 1 and 3, matching the points Answer aims
            // at.
            var position = new Vector3(2f * i - 3f, 0f, 4f);
            _slots[i] = Create<WorldAnswerSlot>($"Answer {i + 1}", s => s.transform.position = position);
        }
        _manager = Create<QuestionManager>("Questions", m => m
            .Set("questionCanvas", _canvas)
            .Set("questionText", _text)
            .Set("timerText", _timer)
            .Set("timerFillImage", _fill)
            .Set("answerSlots", _slots)
            .Set("answerTimeLimit", 3f)
            .Set("wrongAnswerRetryDelay", 0.5f));
        _manager.OnQuestionStarted.AddListener(() => _log.Add("asked"));
        _manager.OnAnswerChosen.AddListener(i => _log.Add("chose " + i));
        _manager.OnCorrectAnswer.AddListener(() => _log.Add("right"));
        _manager.OnWrongAnswer.AddListener(() => _log.Add("wrong"));
    }

    /// <summary>
    /// Every question has the four answers A to D; correct is the index of the right one.
    /// </summary>
    private static T Ask<T>(string text, int correct) where T : QuestionData, new()
    {
        T question = ScriptableObject.CreateInstance<T>();
        question.questionText = text;
        question.answers = new[] { "A", "B", "C", "D" };
        question.correctAnswerIndex = correct;
        return question;
    }

    /// <summary>Turns the camera to a slot (-1: past the first one) and waits.</summary>
    private void Answer(int slot, float seconds = 2.5f)
    {
        // Slot -1 gives x = -5, where no slot stands, so the timer can run out.
        _camera.transform.LookAt(new Vector3(2f * slot - 3f, 0f, 4f));
        Run(seconds);
    }

    [Fact]
    public void GazeAtRightSlotConfirmsItAfterFillDuration()
    {
        _manager.StartQuestion(Ask<QuestionData>("2+2?", 1));
        Assert.True(_canvas.gameObject.activeSelf);
        // Just after the start only the first character shows and the slots are hidden. 0.25 s
        // later the text is complete and the slots are up.
        Assert.Equal("2", _text.text);
        Assert.False(_slots[1].gameObject.activeSelf);
        Run(0.25f);
        Assert.Equal("2+2?", _text.text);
        Assert.True(_slots[1].gameObject.activeSelf);

        // 1.4 s of gaze does not yet confirm the slot, but 1.6 s does, and a right answer closes
        // the canvas.
        Answer(1, 1.4f);
        Assert.Equal(new[] { "asked" }, _log);
        Run(0.2f);
        Assert.Equal(new[] { "asked", "chose 1", "right" }, _log);
        Assert.False(_canvas.gameObject.activeSelf);
    }

    [Fact]
    public void TimeOutAndWrongSlotBothAskAgainAfterRetryDelay()
    {
        _manager.StartQuestion(Ask<QuestionData>("2+2?", 1));
        // 3.5 s passes the 3 s limit, which counts as wrong. The timer is left at 0 with an empty
        // fill, and the slots are hidden.
        Run(3.5f);
        Assert.Equal(new[] { "asked", "wrong" }, _log);
        Assert.Equal("0", _timer.text);
        Assert.Equal(0f, _fill.fillAmount);
        Assert.False(_slots[0].gameObject.activeSelf);

        Run(0.5f);
        Answer(0, 1.8f);
        // After the 0.5 s retry delay the question is asked again. A wrong slot also counts as
        // wrong but keeps the canvas open, and another 0.5 s brings the next ask.
        Assert.Equal(new[] { "asked", "wrong", "asked", "chose 0", "wrong" }, _log);
        Assert.True(_canvas.gameObject.activeSelf);
        Run(0.5f);
        Assert.Equal("asked", _log[^1]);
    }

    [Fact]
    public void RunnerAsksNextQuestionAfterRightAnswerAndCompletesAfterLast()
    {
        var database = ScriptableObject.CreateInstance<QuizDatabase>();
        database.questions = new[] { Ask<QuestionData>("1+1?", 1), Ask<QuestionData>("3-1?", 2) };
        var runner = Create<QuizRunner>("Quiz", r => r.Set("questionManager", _manager).Set("quizDatabase", database));
        runner.OnAllQuestionsCompleted.AddListener(() => _log.Add("done"));

        // The runner asks its first question on waking. Each right answer moves to the next
        // question, and the last one raises completion.
        Answer(1);
        Assert.Equal("3-1?", _text.text);
        Assert.True(_canvas.gameObject.activeSelf);
        Answer(2);
        Assert.Equal(new[] { "asked", "chose 1", "right", "asked", "chose 2", "right", "done" }, _log);
    }

    [Fact]
    public void StoryAnswerAdvancesKillsOrChoosesTheEnding()
    {
        var story = Create<NarrativeQuizRunner>("Story", r => r.Set("questionManager", _manager));
        var outcomes = new List<string>();
        story.OnStoryAdvanced.AddListener(() => outcomes.Add("advance"));
        story.OnDeathTriggered.AddListener(lines => outcomes.Add("death " + string.Join("|", lines)));
        story.OnEndingChosen.AddListener(i => outcomes.Add("ending " + i));
        var trap = Ask<NarrativeQuestionData>("Who?", 1);
        trap.advancesStory = new[] { false, true, false, false };
        trap.deathLines = new[] { "No.", "Again." };
        var ending = Ask<NarrativeQuestionData>("Choose", -1);
        ending.allAnswersAdvance = true;

        // Slot 1 of the trap advances the story, and slot 0 kills with its death lines. Any slot
        // of the ending question picks that ending. 4 s without a gaze passes the limit and also
        // kills.
        foreach ((NarrativeQuestionData question, int slot, float seconds) in
            new[] { (trap, 1, 2.5f), (trap, 0, 2.5f), (ending, 3, 2.5f), (trap, -1, 4f) })
        {
            story.StartQuestion(question);
            Answer(slot, seconds);
            Assert.False(_canvas.gameObject.activeSelf);
        }
        story.StartQuestion(trap);
        // Once cleared, the story ignores answers to a plain question; only the manager's events
        // see them.
        story.ClearCurrentQuestion();
        _manager.StartQuestion(Ask<QuestionData>("1+1?", 1));
        Answer(0);

        Assert.Equal(new[] { "advance", "death No.|Again.", "ending 3", "death No.|Again." }, outcomes);
        Assert.Equal(new[] { "chose 0", "wrong" }, _log.GetRange(_log.Count - 2, 2));
    }
}
