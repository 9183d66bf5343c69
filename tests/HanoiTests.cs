/*
 * Plays Towers of Hanoi through HanoiGameManager by aiming the main camera at a peg and clicking,
 * and checks the won and lost events, the status text and the disk positions. StartHanoi starts a
 * game with a chosen time limit, counts OnGameWon and OnGameLost, then runs 0.9 s. Move clicks a
 * source peg and a target peg, then runs 0.8 s for the disk to land. Wins and losses are counted
 * only after the end display has run, so tests advance time before checking the counters.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class HanoiTests : EngineTest
{
    /// <summary>
    /// X positions of the left, middle and right pegs, used by ClickPeg for aiming and by the
    /// scene-built test for placing pegs.
    /// </summary>
    private static readonly float[] PegX = { -2.5f, 0f, 2.5f };

    private readonly Camera _camera;
    private readonly TextMeshProUGUI _status;
    private int _won;
    private int _lost;

    public HanoiTests()
    {
        // The camera stands 6 units in front of the pegs, at a height of 2.8, and looks straight
        // at the middle one.
        _camera = MainCamera(new Vector3(0f, 2.8f, -6f), new Vector3(0f, 2.8f, 0f));
        _status = Create<TextMeshProUGUI>("Status");
    }

    [Fact]
    public void SolvedTowerWinsAfterTheEndDisplay()
    {
        StartHanoi(30f);
        // The fifteen from-to moves of the four-disk solution, each a pair of peg digits; move[0]
        // - '0' turns a digit character into its peg index.
        foreach (string move in "01 02 12 01 20 21 01 02 12 10 20 12 01 02 12".Split(' '))
        {
            Move(move[0] - '0', move[1] - '0');
        }

        Assert.Equal("Solved in 15 moves! Well done!", _status.text);
        // The solved message shows at once, but the won event waits until the end display has run.
        Assert.Equal(0, _won);
        Run(2.6f);
        Assert.Equal((1, 0), (_won, _lost));
        // Disks the game built itself are removed after the win.
        Assert.Empty(Object.FindObjectsOfType<HanoiDisk>());
    }

    [Fact]
    public void LargerDiskOnSmallerIsRefusedAndStaysSelected()
    {
        StartHanoi(30f);
        HanoiPeg[] pegs = Object.FindObjectsOfType<HanoiPeg>();
        Move(0, 2);

        // After Move(0, 2) the size-1 disk sits on peg 2, so lifting size 2 from peg 0 onto it is
        // refused. That disk stays selected, and the next click, on peg 1, places it.
        ClickPeg(0);
        ClickPeg(2);
        Assert.Equal("Can't place a larger disk on a smaller one!", _status.text);
        ClickPeg(1);
        Run(0.8f);

        // Peg 0 keeps 2 of its 4 disks, peg 1 holds the size-2 disk and peg 2 the size-1 disk.
        Assert.Equal(new[] { 2, 1, 1 }, pegs.Select(p => p.DiskCount));
        Assert.Equal(2, pegs[1].PeekDisk().Size);
    }

    [Fact]
    public void RunningOutOfTimeLoses()
    {
        StartHanoi(1f);
        // StartHanoi has already run 0.9 s, so 1.8 s have passed since StartGame, past the 1 s
        // limit, yet no loss is reported yet.
        Run(0.9f);
        Assert.Equal(0, _lost);

        Run(2.7f);
        Assert.Equal((0, 1), (_won, _lost));
    }

    /// <summary>A move that lands after the time ran out leaves the loss alone.</summary>
    [Fact]
    public void MoveLandingAfterTimeOutKeepsTheLoss()
    {
        StartHanoi(0.5f);
        // With a 0.5 s limit and 0.9 s already run, this move lands after time ran out, and the
        // loss must stand.
        Move(0, 2);
        Run(2.5f);

        Assert.Equal("Time's up! Try again next time.", _status.text);
        Assert.Equal((0, 1), (_won, _lost));
    }

    /// <summary>Scene disks given in any order are stacked largest first on the left peg and outlive the run.</summary>
    [Fact]
    public void SceneBuiltTowerIsRestackedAndKept()
    {
        HanoiPeg[] pegs = PegX.Select(x => Part<HanoiPeg>(new Vector3(x, 1.6f, 0f), 0.2f, 1.5f)).ToArray();
        HanoiDisk[] disks = { Disk(2, 2.5f, 0.175f), Disk(4, -2.5f, 0.175f), Disk(1, 2.5f, 0.325f), Disk(3, -2.5f, 0.325f) };

        StartHanoi(0.5f, game => game.Set("existingPegs", pegs).Set("existingDisks", disks));

        Assert.Equal(4, pegs[0].DiskCount);
        Assert.Equal(1, pegs[0].PeekDisk().Size);
        foreach (HanoiDisk disk in disks)
        {
            Assert.Equal(-2.5f, disk.VisualCenter.x, 3);
            // Restacked from the bottom up: size 4 sits at 0.175 and each smaller disk 0.15
            // higher, so size 1 ends at 0.175 + 3 × 0.15 = 0.625.
            Assert.Equal(0.175f + (4 - disk.Size) * 0.15f, disk.VisualCenter.y, 3);
        }

        Run(3.2f);
        Assert.Equal(1, _lost);
        // Unlike disks the game builds, disks and pegs given from the scene remain after the loss.
        Assert.Equal(4, Object.FindObjectsOfType<HanoiDisk>().Length);
        Assert.Equal(3, Object.FindObjectsOfType<HanoiPeg>().Length);
    }

    private void StartHanoi(float timeLimit, System.Action<HanoiGameManager> configure = null)
    {
        HanoiGameManager game = Create<HanoiGameManager>("Hanoi", g =>
        {
            g.Set("statusText", _status).Set("timeLimit", timeLimit);
            configure?.Invoke(g);
        });
        game.OnGameWon.AddListener(() => _won++);
        game.OnGameLost.AddListener(() => _lost++);
        game.StartGame();
        Run(0.9f);
    }

    private void ClickPeg(int peg)
    {
        // Turns the camera toward the peg at camera height, so the click that follows lands on
        // that peg.
        _camera.transform.LookAt(new Vector3(PegX[peg], 2.8f, 0f));
        Click();
    }

    private void Move(int from, int to)
    {
        ClickPeg(from);
        ClickPeg(to);
        Run(0.8f);
    }

    private static HanoiDisk Disk(int size, float x, float y) =>
        Part<HanoiDisk>(new Vector3(x, y, 0f), 0.45f + size * 0.22f, 0.075f, size);

    /// <summary>A cylinder carrying <typeparamref name="T"/>, with the disk size set before Awake.</summary>
    private static T Part<T>(Vector3 position, float width, float halfHeight, int size = 0) where T : Component
    {
        GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        go.transform.position = position;
        // The y scale is half the height because Unity's cylinder primitive is 2 units tall; a
        // disk with y scale 0.075 is 0.15 thick.
        go.transform.localScale = new Vector3(width, halfHeight, width);
        go.SetActive(false);
        T part = go.AddComponent<T>();
        if (part is HanoiDisk)
        {
            part.Set("diskSize", size);
        }
        go.SetActive(true);
        return part;
    }
}
