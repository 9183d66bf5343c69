/*
 * Plays the scripted ending. PlayDeathSequence types each scientist line character by character on
 * the dialog canvas, fires OnGunFired and waits deathAnimationDelay. It then runs a white flash
 * and raises OnFlashComplete and then OnDeathSequenceComplete. PlayOnlyFlash runs just the flash
 * and raises only OnFlashOnlyComplete. Both entry points first stop every coroutine on this
 * component, so starting one cancels any sequence or flash already in progress, including a nested
 * flash.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class DeathSequenceManager : MonoBehaviour
{
    [Header("Scientist Dialog UI")]
    [Tooltip("Canvas shown while displaying the scientist's death response.")]
    [SerializeField] private Canvas dialogCanvas;
    [Tooltip("TMP text that shows the scientist's line.")]
    [SerializeField] private TextMeshProUGUI dialogText;

    [Header("Timing")]
    [Tooltip("Delay between each revealed character in the typewriter effect (seconds).")]
    [SerializeField] private float typewriterDelay = 0.04f;
    [Tooltip("Pause after the full line is revealed, before moving to the next (seconds).")]
    [SerializeField] private float dialogLinePause = 2.0f;

    [Header("Flash UI")]
    [Tooltip("Full-screen canvas used for the gun-flash effect.")]
    [SerializeField] private Canvas flashCanvas;
    [Tooltip("Full-screen Image on the flash canvas (set color to white, alpha 0).")]
    [SerializeField] private Image flashImage;

    [Header("Flash Curve")]
    [Tooltip("Seconds for the flash to fade in.")]
    [SerializeField] private float flashInDuration  = 0.25f;
    [Tooltip("Seconds to hold the full white flash.")]
    [SerializeField] private float flashHoldDuration = 0.4f;
    [Tooltip("Seconds for the flash to fade out.")]
    [SerializeField] private float flashOutDuration  = 0.6f;
    [Tooltip("Seconds between the death animation starting and the flash beginning. Gives the animation time to play before the screen whites out.")]
    [SerializeField] private float deathAnimationDelay = 0.5f;

    [Header("Events")]
    public UnityEvent OnDeathSequenceComplete;
    public UnityEvent OnGunFired;
    public UnityEvent OnFlashComplete;
    public UnityEvent OnFlashOnlyComplete;

    public void PlayDeathSequence(string[] scientistLines)
    {
        StopAllCoroutines();
        StartCoroutine(RunDeathSequence(scientistLines));
    }

    public void PlayOnlyFlash()
    {
        StopAllCoroutines();
        StartCoroutine(RunFlashOnly());
    }

    private IEnumerator RunFlashOnly()
    {
        yield return StartCoroutine(PlayFlash());
        OnFlashOnlyComplete.Invoke();
    }

    private IEnumerator RunDeathSequence(string[] lines)
    {
        // ── 1. Scientist dialog (typewriter) ──────────────────────────────────
        if (lines != null && lines.Length > 0 && dialogCanvas != null)
        {
            dialogCanvas.gameObject.SetActive(true);

            foreach (string line in lines)
            {
                // Without a text component the line is not shown, but the per-line pause still
                // runs.
                if (dialogText != null)
                {
                    dialogText.text = string.Empty;
                    foreach (char c in line)
                    {
                        // Each character costs typewriterDelay: a 25-character line at 0.04 s
                        // takes 1 s to reveal, and dialogLinePause then adds 2 s.
                        dialogText.text += c;
                        yield return new WaitForSeconds(typewriterDelay);
                    }
                }

                yield return new WaitForSeconds(dialogLinePause);
            }

            dialogCanvas.gameObject.SetActive(false);
        }

        // ── 2. Gun fires immediately, wait for death animation ────────────────
        OnGunFired.Invoke();
        yield return new WaitForSeconds(deathAnimationDelay);

        // ── 3. White flash ────────────────────────────────────────────────────
        yield return StartCoroutine(PlayFlash());

        // ── 4. Flash complete → game logic, then credit roll ──────────────────
        OnFlashComplete.Invoke();
        OnDeathSequenceComplete.Invoke();
    }

    private IEnumerator PlayFlash()
    {
        // With no flash canvas or image the flash finishes at once, so the caller's completion
        // events fire without delay.
        if (flashCanvas == null || flashImage == null)
            yield break;

        flashCanvas.gameObject.SetActive(true);
        // Only the alpha of this copy is changed below, so the flash keeps whatever RGB the image
        // was given in the scene.
        Color c = flashImage.color;

        // Fade in
        float elapsed = 0f;
        while (elapsed < flashInDuration)
        {
            elapsed += Time.deltaTime;
            // Elapsed over duration passes 1 on the last frame, which Mathf.Lerp clamps; the
            // assignment after the loop fixes alpha at 1 when the duration is zero.
            c.a = Mathf.Lerp(0f, 1f, elapsed / flashInDuration);
            flashImage.color = c;
            yield return null;
        }

        c.a = 1f;
        flashImage.color = c;
        yield return new WaitForSeconds(flashHoldDuration);

        // Gradual decay
        elapsed = 0f;
        while (elapsed < flashOutDuration)
        {
            elapsed += Time.deltaTime;
            c.a = Mathf.Lerp(1f, 0f, elapsed / flashOutDuration);
            flashImage.color = c;
            yield return null;
        }

        c.a = 0f;
        flashImage.color = c;
        flashCanvas.gameObject.SetActive(false);
    }
}
