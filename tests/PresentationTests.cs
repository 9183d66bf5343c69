/*
 * Checks the death sequence and its flash, the ending credits, the hands' animation-driven audio
 * and the lighting override. Each test builds its objects and appends events or observed states to
 * _log in arrival order. It then advances frames to compare timing and final state. Death and
 * Hands assemble fully wired objects, while Ui makes bare UI objects whose active state is set
 * before the component is added.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Xunit;

public class PresentationTests : EngineTest
{
    private readonly List<string> _log = new List<string>();

    /// <summary>
    /// Unlike Create, no configuration step runs between adding the component and activation, so it
    /// only suits parts needing no fields.
    /// </summary>
    private static T Ui<T>(string name, bool active = true) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(active);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// The zero typewriter delay and 0.1 s line pause keep the whole sequence short. The flash
    /// starts fully transparent, so a full alpha can only come from the sequence.
    /// </summary>
    private DeathSequenceManager Death(out TextMeshProUGUI line, out Canvas flashCanvas, out Image flash)
    {
        line = Ui<TextMeshProUGUI>("Line");
        flashCanvas = Ui<Canvas>("FlashCanvas", false);
        flash = flashCanvas.gameObject.AddComponent<Image>();
        flash.color = new Color(1f, 1f, 1f, 0f);
        DeathSequenceManager death = Create<DeathSequenceManager>("Death")
            .Set("dialogCanvas", Ui<Canvas>("Dialog", false)).Set("dialogText", line)
            .Set("flashCanvas", flashCanvas).Set("flashImage", flash)
            .Set("typewriterDelay", 0f).Set("dialogLinePause", 0.1f);
        death.OnGunFired.AddListener(() => _log.Add("gun"));
        death.OnFlashComplete.AddListener(() => _log.Add("flash"));
        death.OnDeathSequenceComplete.AddListener(() => _log.Add("done"));
        death.OnFlashOnlyComplete.AddListener(() => _log.Add("flashOnly"));
        return death;
    }

    [Fact]
    public void DeathSequenceTypesLinesThenFiresFlashesAndCompletes()
    {
        DeathSequenceManager death = Death(out TextMeshProUGUI line, out Canvas flashCanvas, out Image flash);
        string[] lines = { "Hi", "Bye" };
        death.PlayDeathSequence(lines);
        // 300 frames of 1/60 s give 5 s of game time. Each frame logs each line the first time it
        // appears, and "white" the first time the flash reaches full alpha, so their order can be
        // compared with the events.
        for (int i = 0; i < 300; i++)
        {
            EngineHost.RunFrame(Host.FrameTime);
            if (System.Array.IndexOf(lines, line.text) >= 0 && !_log.Contains(line.text)) _log.Add(line.text);
            if (flash.color.a == 1f && !_log.Contains("white")) _log.Add("white");
        }
        // Both lines are typed before the gun event, and the flash goes fully white before its
        // event. The sequence ends transparent with the flash canvas off.
        Assert.Equal(new[] { "Hi", "Bye", "gun", "white", "flash", "done" }, _log);
        Assert.Equal(0f, flash.color.a);
        Assert.False(flashCanvas.gameObject.activeSelf);
    }

    [Fact]
    public void PlayOnlyFlashRaisesOnlyItsOwnEvent()
    {
        DeathSequenceManager death = Death(out _, out Canvas flashCanvas, out Image flash);
        death.PlayOnlyFlash();
        Run(0.2f);
        Assert.True(flashCanvas.gameObject.activeSelf);
        Run(2f);
        // Only the flash-only event fires; the gun, flash and completion events of the full
        // sequence never do.
        Assert.Equal(new[] { "flashOnly" }, _log);
        Assert.Equal(0f, flash.color.a);
    }

    [Theory]
    [InlineData(CreditsManager.EndingType.DeathOfClone, 0f)]
    [InlineData(CreditsManager.EndingType.CircleComplete, 1f)]
    public void CreditsUseTheEndingColoursAndFadeTheTextIn(CreditsManager.EndingType ending, float back)
    {
        Canvas canvas = Ui<Canvas>("Credits", false);
        Image background = Ui<Image>("Background");
        TextMeshProUGUI text = Ui<TextMeshProUGUI>("Text");
        CreditsManager credits = Create<CreditsManager>("Manager").Set("creditsCanvas", canvas)
            .Set("background", background).Set("creditsText", text)
            .Set("fadeInDelay", 0.5f).Set("fadeInDuration", 0.5f);
        // With back 0 the background is black and the text white; with back 1 the colours swap.
        // The text starts at alpha 0.
        credits.ShowCredits(ending);
        Assert.True(canvas.gameObject.activeSelf);
        Assert.Equal(new Color(back, back, back), background.color);
        Assert.Equal(new Color(1f - back, 1f - back, 1f - back, 0f), text.color);
        // At 0.45 s the 0.5 s delay has not elapsed. At 1.05 s both the delay and the 0.5 s fade
        // are past, so alpha is 1.
        Run(0.45f);
        Assert.Equal(0f, text.color.a);
        Run(0.6f);
        Assert.Equal(new Color(1f - back, 1f - back, 1f - back), text.color);
    }

    private static AudioSource Source(GameObject go, float clipSeconds, bool loop = false)
    {
        AudioSource source = go.AddComponent<AudioSource>();
        // The sample count is seconds times 44100 at 44100 Hz mono, so 0.5 s gives 22050 samples.
        source.clip = AudioClip.Create("Clip", (int)(clipSeconds * 44100), 1, 44100, false);
        source.loop = loop;
        return source;
    }

    private static HandsAnimationController Hands(out AudioSource gun, out AudioSource music, out AudioSource wind, out AudioSource events)
    {
        // The object stays inactive while the animator and sources are wired, so the controller
        // wakes with its fields set.
        var go = new GameObject("Hands");
        go.SetActive(false);
        var controller = new RuntimeAnimatorController();
        // Each event fires 0.1 s into its state and carries a half-second clip. The Exiting state
        // has no event.
        AnimationEvent Sound(string function) =>
            new AnimationEvent { functionName = function, time = 0.1f, objectReferenceParameter = AudioClip.Create("Cloth", 22050, 1, 44100, false) };
        controller.AddState("PlayExiting", "Base Layer.Rig|Exiting", 1f);
        controller.AddState("PlayIdle", "Base Layer.Rig|Idle", 1f, Sound("Knock"));
        controller.AddState("PlayDeath", "Base Layer.Rig|Death", 1f, Sound("Knock"));
        controller.AddState("PlayChange", "Base Layer.Rig|Change", 1f, Sound("NewEvent"));
        go.AddComponent<Animator>().runtimeAnimatorController = controller;
        HandsAnimationController hands = go.AddComponent<HandsAnimationController>()
            .Set("audioGunShotting", gun = Source(go, 0.5f)).Set("audioGunshot", Source(go, 0.5f))
            .Set("bgMusic", music = Source(go, 1f, true)).Set("bgWind", wind = Source(go, 1f, true))
            .Set("animEventsSource", events = go.AddComponent<AudioSource>());
        go.SetActive(true);
        return hands;
    }

    [Fact]
    public void ExitingCocksTheGunAfterTheStateThenSwapsMusicForWind()
    {
        HandsAnimationController hands = Hands(out AudioSource gun, out AudioSource music, out AudioSource wind, out _);
        music.Play();
        hands.HandleExiting();
        // The Exiting state lasts 1 s. At 0.9 s the music still plays and the gun is quiet; at 1.1
        // s the music has stopped and the gun has started. Wind starts only after the 0.5 s gun
        // clip has had time to end, by 1.6 s.
        Run(0.9f);
        Assert.True(music.isPlaying);
        Assert.False(gun.isPlaying);
        Run(0.2f);
        Assert.False(music.isPlaying);
        Assert.True(gun.isPlaying);
        Assert.False(wind.isPlaying);
        Run(0.5f);
        Assert.True(wind.isPlaying);
    }

    [Fact]
    public void AnimationSoundsStaySilentFromDeathUntilIdle()
    {
        HandsAnimationController hands = Hands(out _, out AudioSource music, out AudioSource wind, out AudioSource events);
        wind.Play();
        hands.HandleDeath();
        // The events 0.1 s into Death and Change play nothing. After HandleIdle the music switch
        // is immediate, the Idle event sounds, and later Change events sound again.
        Run(0.3f);
        hands.HandleChange();
        Run(0.3f);
        Assert.False(events.isPlaying);
        hands.HandleIdle();
        Assert.True(music.isPlaying);
        Assert.False(wind.isPlaying);
        Run(0.3f);
        Assert.True(events.isPlaying);
        Run(1f);
        hands.HandleChange();
        Run(0.3f);
        Assert.True(events.isPlaying);
    }

    [Fact]
    public void LightingOverrideDarkensWhileEnabledAndRestoresAfter()
    {
        // The fog colour is set before the override wakes, so the colour it restores on disable is
        // the one asserted at the end.
        RenderSettings.fogColor = Color.white;
        var lighting = Create<RuntimeLightingOverride>("Lighting", l => l.Set("fogStartDistance", 5f).Set("fogEndDistance", 20f));
        Assert.Equal(AmbientMode.Flat, RenderSettings.ambientMode);
        Assert.Equal(Color.black, RenderSettings.ambientLight);
        Assert.Equal(0f, RenderSettings.ambientIntensity);
        Assert.True(RenderSettings.fog);
        Assert.Equal(FogMode.Linear, RenderSettings.fogMode);
        Assert.Equal((5f, 20f), (RenderSettings.fogStartDistance, RenderSettings.fogEndDistance));
        lighting.enabled = false;
        Assert.Equal(AmbientMode.Skybox, RenderSettings.ambientMode);
        Assert.Equal(new Color(0.212f, 0.227f, 0.259f), RenderSettings.ambientLight);
        Assert.Equal(1f, RenderSettings.ambientIntensity);
        Assert.False(RenderSettings.fog);
        Assert.Equal(FogMode.ExponentialSquared, RenderSettings.fogMode);
        Assert.Equal(Color.white, RenderSettings.fogColor);
        Assert.Equal((0f, 300f), (RenderSettings.fogStartDistance, RenderSettings.fogEndDistance));
    }
}
