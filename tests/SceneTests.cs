/*
 * Full-scene runs build a scene and start a host printing into _output. Text commands are then
 * executed while WaitFor scans the printed log forward from _read. Aim turns absolute mouse
 * offsets into the relative look deltas the host takes, so _aimX and _aimY must follow every look.
 * Answer, PlayMemory and SolveHanoi combine these to play each puzzle, each waiting for a printed
 * cue before acting.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Plays the example's scenes through its own input, as a player typing commands, aiming by the
/// README's mouse offsets, and reads what the host prints.
/// </summary>
public class SceneTests : EngineTest
{
    /// <summary>
    /// Mouse x offsets for answer slots 1 to 4, and for the three pegs.
    /// </summary>
    private static readonly int[] SlotX = { -200, -100, 100, 200 };
    private static readonly int[] PegX = { -188, 0, 188 };
    /// <summary>
    /// One x, y offset per memory cell in cell order, so cell n in the log uses row n - 1.
    /// </summary>
    private static readonly int[,] CellAim =
        { { -79, -134 }, { 0, -136 }, { 79, -134 }, { -94, -158 }, { 0, -161 }, { 94, -158 }, { -117, -192 }, { 0, -197 }, { 117, -192 } };

    private readonly StringWriter _output = new StringWriter();
    private Host _host;
    /// <summary>
    /// End of the output already consumed by WaitFor, so text printed earlier is never matched
    /// again.
    /// </summary>
    private int _read;
    /// <summary>
    /// Current absolute aim, needed because look takes deltas.
    /// </summary>
    private int _aimX;
    private int _aimY;

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void StoryPlaysFromFirstMonologueToCredits(int ending)
    {
        Scenes.BuildStory();
        _host = new Host(_output);

        // A wrong first answer kills; the next clone starts over with the new-clone line. The
        // hands' foley stays muted while the gunshot sounds.
        Answer("2 + 2", 0);
        WaitFor("ScientistLine: — Так не пойдёт.");
        WaitFor("sound Gunshot starts");
        Assert.DoesNotContain("sound HandsFoley starts", WaitFor("sound Gunshot stops"));
        WaitFor("Scientist: — Следующий экземпляр.");
        WaitFor("Scientist: — Сразу к делу.");
        AnswerMath();
        WaitFor("sound HandsFoley starts");
        // The first story question kills whatever the answer, once per story.
        Answer("Оглянись", 1);
        WaitFor("ScientistLine: — Первый экземпляр всегда бракованный.");
        WaitFor("Scientist: — Следующий экземпляр.");
        AnswerMath();
        Answer("Ты ошибся", 1);
        WaitFor("Проверим твою память.");
        WaitFor("sound GunCocking starts");
        PlayMemory();
        Answer("Ты всего лишь копия", 2);
        SolveHanoi();
        Answer("Ты снова ошибёшься", 0);
        Answer("Зачем ты существуешь", 3);
        WaitFor("Scientist: — Ты можешь быть дефектным");
        Answer("Что ты выберешь", ending);
        if (ending == 1)
        {
            // Resisting, the clone walks out under the ending text, breathing until it ends.
            WaitFor("sound Breath starts");
            Assert.DoesNotContain("sound Breath stops", WaitFor("И там он видит нового клона"));
            WaitFor("sound Breath stops");
        }
        WaitFor("CreditsText: ");
        WaitFor("КОНЕЦ");
        Image background = Array.Find(UnityEngine.Object.FindObjectsOfType<Image>(), i => i.gameObject.name == "CreditsBackground");
        // Ending 0 leaves a black credits background, ending 1 a white one.
        Assert.Equal(ending == 0 ? Color.black : Color.white, background.color);
    }

    [Fact]
    public void QuizScenePlaysThroughToStopGame()
    {
        Scenes.BuildQuiz();
        _host = new Host(_output);

        Answer("2 + 2", 1);
        Answer("3 × 3", 2);
        SolveHanoi();
        Answer("10 − 7", 0);
        Answer("12 : 4", 3);
        PlayMemory();
        // The game quits only after the last answer.
        Assert.False(_host.HasQuit);
        Answer("5 + 6", 1);
        Assert.True(_host.HasQuit);
    }

    /// <summary>Runs the game until the text is printed and returns the output up to it.</summary>
    private string WaitFor(string text)
    {
        // At most 1200 steps of 0.1 s, which is 120 s of game time, stopping early if the host
        // quits.
        for (int i = 0; i < 1200 && !_host.HasQuit; i++)
        {
            string all = _output.ToString();
            int at = all.IndexOf(text, _read, StringComparison.Ordinal);
            if (at >= 0)
            {
                string seen = all[_read..(at + text.Length)];
                _read = at + text.Length;
                return seen;
            }
            _host.Execute("wait 0.1");
        }
        throw new Xunit.Sdk.XunitException($"Never printed: {text}\n{_output.ToString()[_read..]}");
    }

    private void Aim(int x, int y)
    {
        _host.Execute($"look {x - _aimX} {y - _aimY}");
        _aimX = x;
        _aimY = y;
        _host.Execute("wait 0.5");
    }

    private void ClickAndWait()
    {
        _host.Execute("click");
        _host.Execute("wait 0.1");
    }

    private void Answer(string question, int slot)
    {
        WaitFor(question);
        // Waiting for the slot label ensures the slots are up before the camera turns.
        WaitFor($"Answer {slot + 1}: ");
        Aim(SlotX[slot], 0);
        // With Aim's own 0.5 s the slot is held for 2 s. The aim then returns to the centre, so
        // the next question starts on no slot.
        _host.Execute("wait 1.5");
        Aim(0, 0);
    }

    private void AnswerMath()
    {
        Answer("2 + 2", 1);
        Answer("3 × 3", 2);
        Answer("10 − 7", 0);
        Answer("12 : 4", 3);
        Answer("5 + 6", 1);
    }

    /// <summary>Each level of the default config: watch the cells light, then click them back.</summary>
    private void PlayMemory()
    {
        foreach (int length in new[] { 2, 3, 4, 5 })
        {
            var lit = new int[length];
            for (int i = 0; i < length; i++)
            {
                string seen = WaitFor(": emission RGBA(2.500, 2.500, 2.500");
                // The match is anchored at the end of the returned text, so it reads the cell
                // whose line just printed. Cell numbers in the log start at 1.
                lit[i] = int.Parse(Regex.Match(seen, @"Cell (\d): emission RGBA\(2\.500, 2\.500, 2\.500$").Groups[1].Value) - 1;
            }
            _host.Execute("wait 1");
            foreach (int cell in lit)
            {
                Aim(CellAim[cell, 0], CellAim[cell, 1]);
                ClickAndWait();
            }
            // A green emission marks the level as passed before the next, longer one starts.
            WaitFor(": emission RGBA(0.000, 2.500, 0.000");
        }
        Aim(0, 0);
    }

    private void SolveHanoi()
    {
        WaitFor("HanoiStatus: Move all disks to the right peg!");
        _host.Execute("wait 1");
        // The recursion moves n - 1 disks aside, moves the largest, then stacks the n - 1 back on
        // it. For four disks that is 2^4 - 1 = 15 moves, which the status line confirms.
        Move(4, 0, 1, 2);
        WaitFor("Solved in 15 moves!");
        Aim(0, 0);
    }

    private void Move(int disks, int from, int via, int to)
    {
        if (disks == 0) return;
        Move(disks - 1, from, to, via);
        Aim(PegX[from], 0);
        ClickAndWait();
        Aim(PegX[to], 0);
        ClickAndWait();
        _host.Execute("wait 0.7");
        Move(disks - 1, via, from, to);
    }
}
