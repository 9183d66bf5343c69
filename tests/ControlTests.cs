using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class ControlTests : EngineTest
{
    /// <summary>
    /// Feeds the same mouse delta (dx, dy) on each of the given number of frames, each
    /// Host.FrameTime long.
    /// </summary>
    private static void Look(float dx, float dy, int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            EngineHost.RunFrame(Host.FrameTime, new Vector2(dx, dy), false);
        }
    }

    /// <summary>
    /// Angle in degrees of the vector (a, b), measured from b toward a; with (x, z) it is the yaw
    /// of a forward vector, and with (y, z) its pitch, positive up.
    /// </summary>
    private static float Degrees(float a, float b) => (float)(System.Math.Atan2(a, b) * 180.0 / System.Math.PI);

    [Fact]
    public void MouseTurnsBodyAndHeadWithinLimitsAfterWarmup()
    {
        var body = new GameObject("Body");
        var head = new GameObject("Head");
        head.transform.SetParent(body.transform);
        // The head stays inactive while the camera and controller are added and their fields set,
        // so the controller only starts at SetActive(true), with everything in place.
        head.SetActive(false);
        head.AddComponent<Camera>();
        head.AddComponent<CameraLookController>()
            .Set("playerBody", body.transform)
            .Set("lookAction", InputActionReference.Create(new InputAction("Look", binding: "<Mouse>/delta")))
            .Set("maxYawRight", 30f).Set("maxYawLeft", 60f).Set("maxPitchUp", 20f).Set("maxPitchDown", 20f);
        head.SetActive(true);
        // Three frames of a large rightward delta must leave the body unturned, while the cursor
        // is already locked.
        Look(500f, 0f, 3);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.Equal(Quaternion.identity, body.transform.rotation);
        // Sixty frames of large positive deltas push both angles to their limits: the body's yaw
        // stops at maxYawRight, 30°, and the head's pitch at maxPitchUp, 20°.
        Look(500f, 500f, 60);
        Vector3 bodyForward = body.transform.forward;
        // Pitch is read from the head's local rotation alone, so the body's yaw doesn't mix into
        // it.
        Vector3 headForward = head.transform.localRotation * new Vector3(0f, 0f, 1f);
        Assert.Equal(30f, Degrees(bodyForward.x, bodyForward.z), 1);
        Assert.Equal(20f, Degrees(headForward.y, headForward.z), 1);
        // Reversing for sixty frames crosses zero and stops at maxYawLeft, giving −60°, and at
        // maxPitchDown, giving −20°. The limits are asymmetric, so each side is checked on its
        // own.
        Look(-500f, -500f, 60);
        bodyForward = body.transform.forward;
        headForward = head.transform.localRotation * new Vector3(0f, 0f, 1f);
        Assert.Equal(-60f, Degrees(bodyForward.x, bodyForward.z), 1);
        Assert.Equal(-20f, Degrees(headForward.y, headForward.z), 1);
    }

    [Fact]
    public void PhasesActivateTheirRunnersAndStopGameQuits()
    {
        var runner2 = new GameObject("QuizRunner2");
        var runner3 = new GameObject("QuizRunner3");
        runner2.SetActive(false);
        runner3.SetActive(false);
        var game = Create<GameController>("Game", g => g.Set("quizRunner2", runner2).Set("quizRunner3", runner3));
        bool quit = false;
        // The stub's Application.Quit only raises quitting, so this flag records whether StopGame
        // asked to quit.
        Application.quitting += () => quit = true;
        // Each phase switches on its own runner: phase 2 leaves runner3 inactive, and phase 3 then
        // activates it.
        game.StartPhase2();
        Assert.True(runner2.activeSelf);
        Assert.False(runner3.activeSelf);
        game.StartPhase3();
        Assert.True(runner3.activeSelf);
        Assert.False(quit);
        game.StopGame();
        Assert.True(quit);
    }

    [Fact]
    public void GazeFillsConfirmsOnceDrainsAndRearmsOnSetup()
    {
        var confirmed = new List<int>();
        Image fill = null;
        TextMeshProUGUI label = null;
        AnswerOptionUI option = Create<AnswerOptionUI>("Option", o =>
        {
            o.gameObject.AddComponent<Image>();
            label = Child<TextMeshProUGUI>(o, "Label");
            fill = Child<Image>(o, "Fill");
            // With fillDuration 0.5 s the fill moves 2 per second. Then 0.25 s hovered gives 0.5,
            // 0.1 s unhovered drains it to 0.3, and 0.3 s hovered again reaches 0.9, still short
            // of a confirmation.
            o.Set("fillDuration", 0.5f);
        });
        option.OnAnswerConfirmed += confirmed.Add;
        option.Setup("Yes", 2);
        Assert.Equal("Yes", label.text);
        Assert.Equal(0f, fill.fillAmount);
        option.SetHovered(true);
        Run(0.25f);
        Assert.Equal(0.5f, fill.fillAmount, 3);
        option.SetHovered(false);
        Run(0.1f);
        Assert.Equal(0.3f, fill.fillAmount, 3);
        option.SetHovered(true);
        Run(0.3f);
        Assert.Empty(confirmed);
        // The next second fills to 1 and confirms index 2 just once, with the fill held at 1
        // rather than restarting.
        Run(1f);
        Assert.Equal(new[] { 2 }, confirmed);
        Assert.Equal(1f, fill.fillAmount);
        // Setup clears the fill and rearms the option. It is still hovered, so 0.6 s, past the 0.5
        // s duration, confirms the new index 3.
        option.Setup("No", 3);
        Assert.Equal(0f, fill.fillAmount);
        Run(0.6f);
        Assert.Equal(new[] { 2, 3 }, confirmed);
    }

    private static T Child<T>(Component parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    [Fact]
    public void DropdownButtonShowsBothValuesOrAsksForASelection()
    {
        TextMeshProUGUI text = Child<TextMeshProUGUI>(new GameObject("Canvas").transform, "Result");
        TMP_Dropdown plain = new GameObject("Plain").AddComponent<TMP_Dropdown>();
        TMP_Dropdown withPlaceholder = new GameObject("WithPlaceholder").AddComponent<TMP_Dropdown>();
        var sample = Create<DropdownSample>("Sample", s => s.Set("text", text)
            .Set("dropdownWithoutPlaceholder", plain).Set("dropdownWithPlaceholder", withPlaceholder));
        plain.value = 2;
        withPlaceholder.value = 1;
        sample.OnButtonClick();
        // Both selected indices are reported, the dropdown without a placeholder first.
        Assert.Equal("Selected values:\n2 - 1", text.text);
        // A value of −1 on the placeholder dropdown gives the error text instead of the values.
        withPlaceholder.value = -1;
        sample.OnButtonClick();
        Assert.Equal("Error: Please make a selection", text.text);
    }
}
