using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents a single peg in the Hanoi tower. Works with pegs built
/// procedurally or pre-existing scene objects, which may already carry
/// their own colliders and materials.
///
/// Requires a MeshRenderer on the same GameObject for visual feedback
/// (selection highlight). If no Collider exists at runtime, one is
/// added automatically so the peg still works inside a pre-built tower.
/// </summary>
public class HanoiPeg : MonoBehaviour
{
    [SerializeField] private int pegIndex;

    private readonly Stack<HanoiDisk> _disks = new Stack<HanoiDisk>();
    private MeshRenderer _meshRenderer;
    private Material _runtimeMaterial;
    private Vector3 _bakeOffset;

    private static readonly Color BaseColor = new Color(0.65f, 0.55f, 0.4f);

    public int PegIndex => pegIndex;

    private void Awake()
    {
        _meshRenderer = GetComponent<MeshRenderer>();

        // Pre-built pegs without a collider get a MeshCollider so the click raycast can still hit
        // them.
        if (GetComponent<Collider>() == null)
        {
            gameObject.AddComponent<MeshCollider>();
        }

        // Difference between the renderer's bounds center and the pivot, captured once at Awake,
        // so VisualCenter follows the mesh even when the pivot is off-center.
        _bakeOffset = _meshRenderer != null
            ? _meshRenderer.bounds.center - transform.position
            : Vector3.zero;

        if (_meshRenderer != null)
        {
            ApplyBaseMaterial();
        }
    }

    public void Initialize(int index)
    {
        pegIndex = index;

        if (_meshRenderer != null)
        {
            ApplyBaseMaterial();
        }
    }

    // Same visual-center convention as HanoiDisk — see HanoiDisk.VisualCenter
    // and HanoiGameManager.DiskTargetPosition.
    public Vector3 VisualCenter => transform.position + _bakeOffset;

    public bool HasDisks => _disks.Count > 0;
    public int DiskCount => _disks.Count;

    public HanoiDisk PeekDisk() => _disks.Count > 0 ? _disks.Peek() : null;

    /// <summary>
    /// True if the peg is empty or its top disk is larger than the one being moved.
    /// </summary>
    public bool CanAccept(HanoiDisk disk)
    {
        // Strictly greater: equal sizes are rejected, and an empty peg accepts any disk.
        return _disks.Count == 0 || _disks.Peek().Size > disk.Size;
    }

    public void PushDisk(HanoiDisk disk) => _disks.Push(disk);

    public HanoiDisk PopDisk() => _disks.Count > 0 ? _disks.Pop() : null;

    /// <summary>
    /// Discards any stacked disk references. Used when a game restarts so
    /// stale disks don't interfere with the next run.
    /// </summary>
    public void ClearStack() => _disks.Clear();

    public void SetHighlighted(bool highlighted, bool isValid = true)
    {
        // Does nothing until a runtime material exists.
        if (_runtimeMaterial == null) return;

        if (highlighted)
        {
            Color tint = isValid ? HighlightColor : InvalidColor;
            _runtimeMaterial.color = tint;
            _runtimeMaterial.SetColor("_EmissionColor", tint * 0.6f);
        }
        else
        {
            _runtimeMaterial.color = BaseColor;
            _runtimeMaterial.SetColor("_EmissionColor", Color.black);
        }
    }

    private void ApplyBaseMaterial()
    {
        // Initialize calls this again after Awake; the previous runtime material is destroyed so
        // it does not leak.
        if (_runtimeMaterial != null) Destroy(_runtimeMaterial);

        _runtimeMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit"));
        _runtimeMaterial.color = BaseColor;
        // Emission must be enabled on the URP material or the _EmissionColor glow set in
        // SetHighlighted would not show.
        _runtimeMaterial.EnableKeyword("_EMISSION");
        _runtimeMaterial.SetColor("_EmissionColor", Color.black);

        _meshRenderer.material = _runtimeMaterial;
    }

    private void OnDestroy()
    {
        if (_runtimeMaterial != null) Destroy(_runtimeMaterial);
    }

    // Highlight is a soft green emission glow (not a hard white tint) so it
    // reads as lit without competing with the warm base colors of the
    // pegs/disks around it.
    private static readonly Color HighlightColor = new Color(0.30f, 0.90f, 0.35f);
    private static readonly Color InvalidColor = new Color(0.90f, 0.30f, 0.25f);
}
