/*
 * Darkens the scene by replacing the global RenderSettings ambient light and fog with configurable
 * values while enabled. OnEnable snapshots the eight affected settings into private fields before
 * overwriting them, and OnDisable writes that snapshot back. The cache must be taken before the
 * override, or disabling would restore the dark values.
 */
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Darkens the scene at runtime by overriding the ambient light and fog in RenderSettings
/// while enabled, and restores the original settings when disabled.
/// </summary>
public class RuntimeLightingOverride : MonoBehaviour
{
    /// <summary>
    /// With the default of 0 and a black ambient colour, the flat ambient term adds no light.
    /// </summary>
    [Tooltip("Ambient light intensity multiplier (0 = fully dark).")]
    [SerializeField, Range(0f, 8f)] private float ambientIntensity;

    [Header("Ambient Light")]
    [Tooltip("Color of the ambient light during runtime.")]
    [SerializeField] private Color ambientColor = Color.black;

    [Header("Fog")]
    [Tooltip("Enable fog at runtime.")]
    [SerializeField] private bool enableFog = true;

    [Tooltip("Fog color — should match the ambient color for a seamless cutoff.")]
    [SerializeField] private Color fogColor = new Color(0.02f, 0.02f, 0.02f);

    [Tooltip("Distance at which fog starts to appear.")]
    [SerializeField] private float fogStartDistance = 10f;

    [Tooltip("Distance at which fog becomes fully opaque — acts as the hard visibility limit.")]
    [SerializeField] private float fogEndDistance = 30f;

    private Color _originalAmbientLight;
    private float _originalAmbientIntensity;
    private AmbientMode _originalAmbientMode;
    private bool _originalFogEnabled;
    private Color _originalFogColor;
    private float _originalFogStartDistance;
    private float _originalFogEndDistance;
    private FogMode _originalFogMode;

    private void OnEnable()
    {
        // Caching must come first; reversed, the snapshot would hold the dark values and disabling
        // would leave the scene dark.
        CacheOriginalSettings();
        ApplyDarkSettings();
    }

    private void OnDisable()
    {
        // Restores the values cached by the most recent OnEnable.
        RestoreOriginalSettings();
    }

    private void CacheOriginalSettings()
    {
        _originalAmbientLight = RenderSettings.ambientLight;
        _originalAmbientIntensity = RenderSettings.ambientIntensity;
        _originalAmbientMode = RenderSettings.ambientMode;
        _originalFogEnabled = RenderSettings.fog;
        _originalFogColor = RenderSettings.fogColor;
        _originalFogStartDistance = RenderSettings.fogStartDistance;
        _originalFogEndDistance = RenderSettings.fogEndDistance;
        _originalFogMode = RenderSettings.fogMode;
    }

    private void ApplyDarkSettings()
    {
        // Flat mode makes the single ambientLight colour the ambient source instead of a gradient
        // or skybox.
        RenderSettings.ambientMode = AmbientMode.Flat;
        RenderSettings.ambientLight = ambientColor;
        RenderSettings.ambientIntensity = ambientIntensity;
        // When enableFog is false, the fog colour and distances below are still written but stay
        // invisible until fog is turned on.
        RenderSettings.fog = enableFog;
        // Linear mode is the one that uses start and end distances; with 10 and 30, fog begins at
        // 10 units and is fully opaque at 30.
        RenderSettings.fogMode = FogMode.Linear;
        RenderSettings.fogColor = fogColor;
        RenderSettings.fogStartDistance = fogStartDistance;
        RenderSettings.fogEndDistance = fogEndDistance;
    }

    private void RestoreOriginalSettings()
    {
        // Every setting ApplyDarkSettings changed, including fogMode, is written back here from
        // the cache.
        RenderSettings.ambientMode = _originalAmbientMode;
        RenderSettings.ambientLight = _originalAmbientLight;
        RenderSettings.ambientIntensity = _originalAmbientIntensity;
        RenderSettings.fog = _originalFogEnabled;
        RenderSettings.fogColor = _originalFogColor;
        RenderSettings.fogStartDistance = _originalFogStartDistance;
        RenderSettings.fogEndDistance = _originalFogEndDistance;
        RenderSettings.fogMode = _originalFogMode;
    }
}
