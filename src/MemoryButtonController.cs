using UnityEngine;

/// <summary>
/// Lives on the memory game's button object. Applies colored emission
/// feedback (idle / wrong / correct / pressed) on top of the button's own
/// URP/Lit material.
///
/// Does not detect presses itself; its appearance and interactability are
/// set from outside through Initialize, SetState and IsInteractable.
/// </summary>
[RequireComponent(typeof(Renderer))]
public class MemoryButtonController : MonoBehaviour
{
    [Tooltip("Multiplier applied to the emission colour.")]
    [SerializeField] private float emissionIntensity = 2.5f;

    public int Index { get; private set; }
    public bool IsInteractable { get; set; }

    private Renderer _renderer;
    private Material _material;

    private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");
    private static readonly int EmissionColorId = Shader.PropertyToID("_EmissionColor");

    private void Awake()
    {
        _renderer = GetComponent<Renderer>();
        // Renderer.material returns a per-instance copy, so state colors affect only this button;
        // the copy is destroyed in OnDestroy.
        _material = _renderer.material;
        _material.EnableKeyword("_EMISSION");
    }

    private void OnDestroy()
    {
        if (_material != null) Destroy(_material);
    }

    public void Initialize(int index)
    {
        Index = index;
        IsInteractable = false;
        SetState(MemoryButtonState.Idle);
    }

    public void SetState(MemoryButtonState state)
    {
        // The base color is forced to black so the button's visible color comes from emission
        // alone.
        _material.SetColor(BaseColorId, Color.black);

        Color emission = state switch
        {
            MemoryButtonState.Idle => Color.black,
            MemoryButtonState.Wrong => Color.red * emissionIntensity,
            MemoryButtonState.Correct => Color.green * emissionIntensity,
            _ => Color.white * emissionIntensity, // Pressed
        };

        _material.SetColor(EmissionColorId, emission);
    }
}
