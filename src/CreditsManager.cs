/*
 * Shows the end-of-game credits. ShowCredits picks a background and text colour for the given
 * ending, fills in and activates the canvas, then starts a coroutine. The coroutine waits
 * fadeInDelay and raises the text alpha from zero to one over fadeInDuration. It fades from the
 * colour that ShowCredits set, so that assignment has to come first.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class CreditsManager : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField] private Canvas creditsCanvas;
    [SerializeField] private Image background;
    [SerializeField] private TextMeshProUGUI creditsText;

    public enum EndingType
    {
        DeathOfClone,   // Black background, white text fading in
        CircleComplete  // White background, black text fading in
    }

    [Header("Content")]
    [TextArea(4, 12)]
    [SerializeField] private string creditsContent = "WHO AM I?\n\n" +
                                                     "Игра была создана с помощью Unity\n" +
                                                     "Автор: Иван Петров\n" +
                                                     "Номер брони: XX000000\n" +
                                                     "Модели созданы в Blender\n" +
                                                     "Исходный код хранится на github\n\n" +
                                                     "КОНЕЦ";

    [Header("Timing")]
    [Tooltip("Seconds before the credits text starts fading in.")]
    [SerializeField] private float fadeInDelay = 1.0f;
    [Tooltip("Seconds for the credits text to fade in.")]
    [SerializeField] private float fadeInDuration = 2.0f;

    public void ShowCredits(EndingType ending)
    {
        if (ending == EndingType.DeathOfClone)
        {
            // Black background; white text starts transparent for the fade-in
            background.color = Color.black;
            creditsText.color = new Color(1f, 1f, 1f, 0f);
        }
        else
        {
            // White background; black text starts transparent for the fade-in
            background.color = Color.white;
            creditsText.color = new Color(0f, 0f, 0f, 0f);
        }

        creditsText.text = creditsContent;
        creditsCanvas.gameObject.SetActive(true);
        // Cancels any fade still running from an earlier call, so two coroutines never write the
        // text colour at once.
        StopAllCoroutines();
        StartCoroutine(FadeInCredits());
    }

    private IEnumerator FadeInCredits()
    {
        yield return new WaitForSeconds(fadeInDelay);

        // Both colours come from the text's current colour, so only alpha changes and the RGB
        // stays the white or black chosen for the ending.
        Color targetColor = creditsText.color;
        targetColor.a = 1f;

        float elapsed = 0f;
        Color startColor = creditsText.color;

        while (elapsed < fadeInDuration)
        {
            elapsed += Time.deltaTime;
            // Alpha tracks elapsed time linearly: with fadeInDuration 2, one second in gives alpha
            // 0.5.
            creditsText.color = Color.Lerp(startColor, targetColor, elapsed / fadeInDuration);
            yield return null;
        }

        // Guarantees full opacity even when fadeInDuration is zero or negative and the loop body
        // never runs.
        creditsText.color = targetColor;
    }
}
