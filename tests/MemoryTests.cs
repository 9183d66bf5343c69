/*
 * Plays the memory game on four cube cells in a row under a camera looking down on them, with a
 * config of two levels that light one cell and then two. WatchSequence lets the game show a
 * level's sequence and records the order in which cells light up. ClickCell then repeats or breaks
 * that order by aiming the camera at a cell and clicking. Counters on OnGameComplete and
 * OnGameFailed, together with each cell's emission colour, show the outcome.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class MemoryTests : EngineTest
{
    private readonly Camera _camera;
    private readonly MemoryButtonController[] _cells = new MemoryButtonController[4];
    private int _complete;
    private int _failed;

    public MemoryTests()
    {
        _camera = MainCamera(new Vector3(0f, 2f, -2f), Vector3.zero);
        for (int i = 0; i < _cells.Length; i++)
        {
            GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // Cells sit 0.5 apart at x −0.75, −0.25, 0.25 and 0.75, flat boxes that the camera at
            // (0, 2, −2) sees from above.
            cube.transform.position = new Vector3(i * 0.5f - 0.75f, 0f, 0f);
            cube.transform.localScale = new Vector3(0.3f, 0.1f, 0.3f);
            _cells[i] = cube.AddComponent<MemoryButtonController>();
        }
        MemoryGameConfig config = ScriptableObject.CreateInstance<MemoryGameConfig>();
        config.levels = new[] { new MemoryLevelConfig { cubesToLight = 1 }, new MemoryLevelConfig { cubesToLight = 2 } };
        MemoryGameManager game = Create<MemoryGameManager>("Memory", g => g.Set("config", config).Set("cells", _cells));
        game.OnGameComplete.AddListener(() => _complete++);
        game.OnGameFailed.AddListener(() => _failed++);
        game.StartGame();
    }

    [Fact]
    public void RepeatingEachLevelsSequenceCompletesTheGame()
    {
        // Ignored: cells take no clicks before the sequence has been shown.
        ClickCell(0);
        foreach (int length in new[] { 1, 2 })
        {
            List<int> lit = WatchSequence();
            Assert.Equal(length, lit.Count);
            Assert.Equal(0, _complete);
            lit.ForEach(ClickCell);
        }

        // The completion event comes only after a further 1.1 s.
        Run(1.1f);
        Assert.Equal((1, 0), (_complete, _failed));
    }

    [Fact]
    public void WrongCellFailsAndLaterClicksDoNotCount()
    {
        List<int> lit = WatchSequence();
        // The cell after the first lit one, wrapping from 3 to 0, so it is never the cell that was
        // lit first.
        int wrong = (lit[0] + 1) % _cells.Length;
        ClickCell(wrong);

        // A wrong click shows red at 2.5 times intensity and fails the game at once.
        Assert.Equal(Color.red * 2.5f, Emission(wrong));
        Assert.Equal((0, 1), (_complete, _failed));
        // Emissions are snapshotted so the test can show that the clicks and the 2.5 s after the
        // failure change nothing.
        Color[] shown = _cells.Select((_, i) => Emission(i)).ToArray();
        ClickCell(lit[0]);
        ClickCell(wrong);
        Run(2.5f);
        Assert.Equal(shown, _cells.Select((_, i) => Emission(i)));
        Assert.Equal((0, 1), (_complete, _failed));
    }

    /// <summary>Runs frames until the cells take input, noting each cell as it lights up.</summary>
    private List<int> WatchSequence()
    {
        var lit = new List<int>();
        var wasLit = new bool[_cells.Length];
        // Cell 0 taking input marks the end of the showing; the 600-frame cap ends the loop if it
        // never does.
        for (int frame = 0; !_cells[0].IsInteractable && frame < 600; frame++)
        {
            EngineHost.RunFrame(Host.FrameTime);
            for (int i = 0; i < _cells.Length; i++)
            {
                // Only Pressed (white) has blue in its emission.
                bool on = Emission(i).b > 0f;
                // A cell is noted on the frame it turns on, so a cell lit again after going dark
                // is recorded again.
                if (on && !wasLit[i])
                {
                    lit.Add(i);
                }
                wasLit[i] = on;
            }
        }
        return lit;
    }

    private void ClickCell(int cell)
    {
        _camera.transform.LookAt(_cells[cell].transform.position);
        Click();
    }

    /// <summary>
    /// Reads the _EmissionColor of the cell's material, the colour the tests check for lit and
    /// wrong cells.
    /// </summary>
    private Color Emission(int cell) => _cells[cell].GetComponent<Renderer>().material.GetColor("_EmissionColor");
}
