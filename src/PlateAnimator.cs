using System.Collections;
using UnityEngine;

/// <summary>
/// Raises a mini-game plate out of the floor when the scientist first names its game.
/// </summary>
public class PlateAnimator : MonoBehaviour
{
    [Tooltip("How far the plate rises above where the scene placed it (units).")]
    [SerializeField] private float riseHeight = 1f;
    [Tooltip("Seconds the rise takes.")]
    [SerializeField] private float riseDuration = 1.5f;

    private Vector3 _startLocalPosition;

    private void Awake()
    {
        // Captured once, so a rise after a restart ends at the same top instead of climbing higher.
        _startLocalPosition = transform.localPosition;
    }

    public void RiseUp()
    {
        StopAllCoroutines();
        StartCoroutine(Rise());
    }

    private IEnumerator Rise()
    {
        Vector3 from = transform.localPosition;
        Vector3 to = _startLocalPosition + Vector3.up * riseHeight;
        float elapsed = 0f;
        while (elapsed < riseDuration)
        {
            elapsed += Time.deltaTime;
            transform.localPosition = Vector3.Lerp(from, to, elapsed / riseDuration);
            yield return null;
        }
        transform.localPosition = to;
    }
}
