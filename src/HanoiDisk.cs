/*
 * Sets up a Hanoi disk's visuals from its size: a per-disk material coloured from a four-entry
 * palette, a collider if none exists, and a child point light. SetSelected switches that light on
 * along with a brightened, emissive tint. The disk records the offset between the transform pivot
 * and the mesh bounds centre, so VisualCenter and SetVisualPosition work in terms of the visible
 * mesh. OnDestroy releases the material it created.
 */
using UnityEngine;

public class HanoiDisk : MonoBehaviour
{
    public int Size { get { return diskSize; } }

    [SerializeField] private int diskSize = 1;
    private MeshRenderer _meshRenderer;
    private Material _runtimeMaterial;
    private Color _baseColor;
    private Vector3 _bakeOffset;
    
    void Awake()
    {
        // A serialized size of zero or less skips setup here, leaving initialization to a call to
        // Initialize.
        if(diskSize > 0)
            InitializeInternal(diskSize);
    }

    public void Initialize(int size)
    {
        diskSize = size;
        InitializeInternal(size);
    }

    // World position of the visible mesh centre.
    public Vector3 VisualCenter
    {
        get { return transform.position + _bakeOffset; }
    }

    // Moves the GameObject so the visible mesh centre lands on worldPos.
    public void SetVisualPosition(Vector3 worldPos)
    {
        // With an offset of (0, 0.1, 0), placing the centre at (1, 2, 0) puts the pivot at (1,
        // 1.9, 0).
        transform.position = worldPos - _bakeOffset;
    }

    private static readonly Color[] DiskColors = new Color[]
    {
        new Color(0.85f, 0.25f, 0.25f), // 1: Red
        new Color(0.90f, 0.65f, 0.15f), // 2: Amber
        new Color(0.25f, 0.75f, 0.35f), // 3: Green
        new Color(0.25f, 0.45f, 0.85f), // 4: Blue
    };

    private Light _glowLight;

    public void SetSelected(bool selected)
    {
        if (_runtimeMaterial == null) return;

        if (selected)
        {
            // 45% tint toward white, plus emission and the glow light
            _runtimeMaterial.color = Color.Lerp(_baseColor, Color.white, 0.45f);
            _runtimeMaterial.SetColor("_EmissionColor", _baseColor * 1.8f);
            if (_glowLight != null) { _glowLight.enabled = true; _glowLight.intensity = 2.5f; }
        }
        else
        {
            _runtimeMaterial.color = _baseColor;
            _runtimeMaterial.SetColor("_EmissionColor", Color.black);
            if (_glowLight != null) { _glowLight.enabled = false; _glowLight.intensity = 0f; }
        }
    }

    private void InitializeInternal(int size)
    {
        _meshRenderer = GetComponent<MeshRenderer>();

        if (GetComponent<Collider>() == null)
            gameObject.AddComponent<MeshCollider>();

        _bakeOffset = _meshRenderer != null
            ? _meshRenderer.bounds.center - transform.position
            : Vector3.zero;

        // Sizes map to palette index size − 1, clamped: size 1 is red, size 4 and anything larger
        // reuse blue, and zero or negative sizes fall back to red.
        _baseColor = DiskColors[Mathf.Clamp(size - 1, 0, DiskColors.Length - 1)];

        // One material instance per disk (not sharedMaterial)
        _runtimeMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit"));
        _runtimeMaterial.color = _baseColor;
        _runtimeMaterial.EnableKeyword("_EMISSION");
        _runtimeMaterial.SetColor("_EmissionColor", Color.black);

        if (_meshRenderer != null)
            _meshRenderer.material = _runtimeMaterial;

        // Point light child — lights the rod and nearby surfaces when selected.
        //    Starts disabled; SetSelected toggles it.
        GameObject lightObj = new GameObject("DiskGlowLight");
        // The light is parented without keeping its world position and then moved to the
        // world-space mesh centre, so it sits on the visible disk rather than on the pivot.
        lightObj.transform.SetParent(transform, false);
        lightObj.transform.position = VisualCenter;
        _glowLight = lightObj.AddComponent<Light>();
        _glowLight.type = LightType.Point;
        _glowLight.color = _baseColor;
        _glowLight.intensity = 0f;
        _glowLight.range = 1.5f;
        _glowLight.enabled = false;
    }

    private void OnDestroy()
    {
        if (_runtimeMaterial != null)
            Destroy(_runtimeMaterial);
    }
}
