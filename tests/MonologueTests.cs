/*
 * Tests for the typed monologue and the rising plate. Each test advances game time in 1/60 s
 * frames and checks the text, the canvas state and the events recorded in a shared log.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;

public class MonologueTests : EngineTest
{
    private readonly Canvas _canvas;
    private readonly TextMeshProUGUI _text;
    private readonly MonologueManager _monologue;
    private readonly List<string> _log = new List<string>();

    /// <summary>
    /// Fields are set before the objects wake. The 0.1 s per character and the 1 s line pause fix
    /// the timings the tests expect.
    /// </summary>
    public MonologueTests()
    {
        _canvas = Create<Canvas>("MonologueCanvas");
        _canvas.gameObject.SetActive(false);
        _text = Create<TextMeshProUGUI>("Scientist");
        _monologue = Create<MonologueManager>("Monologue", m => m
            .Set("monologueCanvas", _canvas)
            .Set("monologueText", _text)
            .Set("typewriterDelay", 0.1f)
            .Set("linePause", 1f));
        _monologue.OnLineStarted.AddListener(i => _log.Add("line " + i));
        _monologue.OnMonologueComplete.AddListener(() => _log.Add("complete"));
    }

    [Fact]
    public void LinesShowOneByOneThenMonologueCompletes()
    {
        _monologue.StartMonologue(new[] { "Hi", "Bye" });
        Assert.True(_canvas.gameObject.activeSelf);
        // At 1 s the two letters of "Hi" have had 0.2 s to type. 0.6 s later the second line is
        // showing. "complete" arrives only after its own pause, and by then the canvas is hidden.
        Run(1f);
        Assert.Equal("Hi", _text.text);
        Run(0.6f);
        Assert.Equal("Bye", _text.text);
        Assert.Equal(new[] { "line 0", "line 1" }, _log);
        Run(1f);
        Assert.Equal(new[] { "line 0", "line 1", "complete" }, _log);
        Assert.False(_canvas.gameObject.activeSelf);
    }

    [Fact]
    public void NewMonologueReplacesRunningOne()
    {
        _monologue.StartMonologue(new[] { "First" });
        Run(0.2f);
        _monologue.StartMonologue(new[] { "Next" });
        Run(3f);
        // The first line started once before the new call took over. Only one completion fires,
        // and the replacement text stays.
        Assert.Equal(new[] { "line 0", "line 0", "complete" }, _log);
        Assert.Equal("Next", _text.text);
    }

    [Fact]
    public void PlateRisesByRiseHeightOverRiseDurationOnlyOnce()
    {
        var plate = Create<PlateAnimator>("Plate", p =>
        {
            p.Set("riseHeight", 2f).Set("riseDuration", 1f);
            p.transform.position = new Vector3(0f, -1f, 2f);
        });
        plate.RiseUp();
        Run(0.5f);
        // Halfway through the 1 s rise from y = -1 by 2, y is near 0. At 1.1 s it sits at exactly
        // 1, and a second call leaves it there.
        Assert.InRange(plate.transform.position.y, -0.2f, 0.2f);
        Run(0.6f);
        Assert.Equal(new Vector3(0f, 1f, 2f), plate.transform.position);
        plate.RiseUp();
        Run(1.2f);
        Assert.Equal(new Vector3(0f, 1f, 2f), plate.transform.position);
    }
}
