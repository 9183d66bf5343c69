/*
 * Drives a hand rig's Animator from public cue methods and coordinates audio around those cues.
 * Each cue clears all pending triggers before setting its own. The exit cue starts a coroutine
 * that waits for the Exiting state to finish, then cuts background music, plays the gun clip and
 * starts wind once that clip's length has passed. The idle cue cancels that chain and restores
 * music. Death sets a flag that mutes animation-event sounds until idle clears it again.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class HandsAnimationController : MonoBehaviour
{
    /// <summary>
    /// Hashing each name once lets every SetTrigger and ResetTrigger call use the int instead of a
    /// string lookup.
    /// </summary>
    private static readonly int TriggerPlayIdle        = Animator.StringToHash("PlayIdle");
    private static readonly int TriggerPlayChange      = Animator.StringToHash("PlayChange");
    private static readonly int TriggerPlayBravo       = Animator.StringToHash("PlayBravo");
    private static readonly int TriggerPlayBravo2      = Animator.StringToHash("PlayBravo2");
    private static readonly int TriggerPlayBravo2Idle  = Animator.StringToHash("PlayBravo2Idle");
    private static readonly int TriggerPlayICanBetter  = Animator.StringToHash("PlayICanBetter");
    private static readonly int TriggerPlayDeath       = Animator.StringToHash("PlayDeath");
    private static readonly int TriggerPlayWait        = Animator.StringToHash("PlayWait");
    private static readonly int TriggerPlayExiting     = Animator.StringToHash("PlayExiting");
    private static readonly int TriggerPlayReturn      = Animator.StringToHash("PlayReturn");
    private static readonly int TriggerPlayThink       = Animator.StringToHash("PlayThink");
    private static readonly int TriggerPlayFinalPhase  = Animator.StringToHash("PlayBravo");

    [Header("Audio")]
    [Tooltip("AudioSource that plays the gun-cocking/shotting sound when character exits. BGMusic is cut the moment this clip finishes.")]
    [SerializeField] private AudioSource audioGunShotting;
    [Tooltip("AudioSource that plays the gunshot sound on death.")]
    [SerializeField] private AudioSource audioGunshot;
    [Tooltip("Background music AudioSource — stopped abruptly after AudioGunShotting finishes.")]
    [SerializeField] private AudioSource bgMusic;
    [Tooltip("Ambient wind AudioSource — starts playing immediately after BGMusic is stopped.")]
    [SerializeField] private AudioSource bgWind;
    [Tooltip("AudioSource used to play one-shot sounds triggered by animation events (Cloth, Knock, etc.).")]
    [SerializeField] private AudioSource animEventsSource;

    private Animator _animator;
    /// <summary>
    /// Set by HandleDeath and cleared only by HandleIdle; while true, PlayAnimationEventClip drops
    /// every event sound.
    /// </summary>
    private bool _suppressAnimationSounds = false;

    private void Awake()
    {
        _animator = GetComponent<Animator>();
    }

    public void HandleIdle()
    {
        _suppressAnimationSounds = false;
        // Cancels a pending exit wait or wind start, which would undo the audio restored below.
        StopAllCoroutines();
        ResetAllTriggers();
        _animator.SetTrigger(TriggerPlayIdle);
        // Music resumes only if it had stopped, so a track that is still playing is not restarted
        // from its beginning by Play.
        if (bgMusic != null && !bgMusic.isPlaying)
            bgMusic.Play();
        if (bgWind != null && bgWind.isPlaying)
            bgWind.Stop();
    }

    public void HandleWait()
    {
        ResetAllTriggers();
        _animator.SetTrigger(TriggerPlayWait);
    }

    /// <summary>
    /// Full "layer.state" path matched by IsName in the exit coroutine; if the layer or state is
    /// renamed in the controller, the coroutine never matches and keeps polling.
    /// </summary>
    private const string ExitingStateName = "Base Layer.Rig|Exiting";

    public void HandleExiting()
    {
        ResetAllTriggers();
        // Stops an earlier exit wait first, so two waits cannot each cut the music and fire the
        // gun clip.
        StopAllCoroutines();
        _animator.SetTrigger(TriggerPlayExiting);
        StartCoroutine(PlayGunShotAfterExiting());
    }

    public void HandleReturn()
    {
        ResetAllTriggers();
        _animator.SetTrigger(TriggerPlayReturn);
    }

    public void HandleThink()
    {
        ResetAllTriggers();
        _animator.SetTrigger(TriggerPlayThink);
    }

    public void HandleFinalPhase()
    {
        ResetAllTriggers();
        _animator.SetTrigger(TriggerPlayFinalPhase);
    }

    public void HandleDeath()
    {
        // Set before the Death trigger so clips fired by events in the dying animation stay
        // silent.
        _suppressAnimationSounds = true;
        ResetAllTriggers();
        StopAllCoroutines();
        _animator.SetTrigger(TriggerPlayDeath);
        if (audioGunshot != null)
            audioGunshot.Play();
    }

    public void PlayGunshot()
    {
        if (audioGunshot != null)
            audioGunshot.Play();
    }

    public void HandleStop()
    {
        StopAllCoroutines();
        ResetAllTriggers();
        // Disabling the Animator freezes the pose; no method here sets enabled back to true, so
        // later cue triggers have no visible effect.
        _animator.enabled = false;
    }

    public void HandleChange()
    {
        ResetAllTriggers();
        _animator.SetTrigger(TriggerPlayChange);
    }

    public void HandleBravo()
    {
        ResetAllTriggers();
        _animator.SetTrigger(TriggerPlayBravo);
    }

    public void HandleBravo2()
    {
        ResetAllTriggers();
        _animator.SetTrigger(TriggerPlayBravo2);
    }

    public void HandleBravo2Idle()
    {
        ResetAllTriggers();
        _animator.SetTrigger(TriggerPlayBravo2Idle);
    }

    public void HandleICanBetter()
    {
        ResetAllTriggers();
        _animator.SetTrigger(TriggerPlayICanBetter);
    }

    /// <summary>
    /// Receives animation events; it shares the clip player with Knock, so both play whatever clip
    /// the event carries.
    /// </summary>
    public void NewEvent(AnimationEvent animEvent)
    {
        PlayAnimationEventClip(animEvent);
    }

    public void Knock(AnimationEvent animEvent)
    {
        PlayAnimationEventClip(animEvent);
    }

    private void PlayAnimationEventClip(AnimationEvent animEvent)
    {
        if (animEventsSource == null) return;

        if (_suppressAnimationSounds) return;

        // The clip comes from the event's object parameter; an event with no object, or with an
        // object that is not an AudioClip, plays nothing.
        var clip = animEvent.objectReferenceParameter as AudioClip;
        if (clip != null)
            animEventsSource.PlayOneShot(clip);
    }

    /// <summary>
    /// A trigger that is set but not yet consumed by a transition would otherwise fire later and
    /// override the newest cue.
    /// </summary>
    private void ResetAllTriggers()
    {
        _animator.ResetTrigger(TriggerPlayIdle);
        _animator.ResetTrigger(TriggerPlayChange);
        _animator.ResetTrigger(TriggerPlayBravo);
        _animator.ResetTrigger(TriggerPlayBravo2);
        _animator.ResetTrigger(TriggerPlayBravo2Idle);
        _animator.ResetTrigger(TriggerPlayICanBetter);
        _animator.ResetTrigger(TriggerPlayDeath);
        _animator.ResetTrigger(TriggerPlayWait);
        _animator.ResetTrigger(TriggerPlayExiting);
        _animator.ResetTrigger(TriggerPlayReturn);
        _animator.ResetTrigger(TriggerPlayThink);
    }

    // Waits until the Animator has played the Exiting state to its end, then plays the gun.
    private System.Collections.IEnumerator PlayGunShotAfterExiting()
    {
        // Give the animator one frame to transition into Exiting
        yield return null;

        // Poll until the Exiting state has reached its end
        while (true)
        {
            var state = _animator.GetCurrentAnimatorStateInfo(0);
            // Layer 0 only; normalizedTime reaches 1 when Exiting has played once through. If
            // another cue moves the Animator elsewhere first, this keeps polling until
            // StopAllCoroutines runs in HandleExiting, HandleIdle, HandleDeath or HandleStop.
            if (state.IsName(ExitingStateName) && state.normalizedTime >= 1f)
                break;
            yield return null;
        }

        // Music is stopped and wind scheduled only when the gun-clip source exists; without it,
        // music keeps playing after the exit.
        if (audioGunShotting != null)
        {
            if (bgMusic != null)
                bgMusic.Stop();
            audioGunShotting.Play();
            if (bgWind != null)
                StartCoroutine(StartBgWindAfterShot());
        }
    }

    private System.Collections.IEnumerator StartBgWindAfterShot()
    {
        // The wait matches the gun clip's length, e.g. a 1.5 s clip delays wind by 1.5 s of scaled
        // time; with no clip assigned the wait is zero seconds.
        float shotDuration = audioGunShotting.clip != null ? audioGunShotting.clip.length : 0f;
        yield return new WaitForSeconds(shotDuration);
        // Checked again because the field can be cleared while the coroutine is waiting.
        if (bgWind != null)
            bgWind.Play();
    }
}
