using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using TMPro;

/// <summary>
/// Orchestrates a single Hanoi playthrough: you can either supply your own
/// pre-built peg-and-disk objects from the Unity hierarchy (recommended) or
/// let this script generate a default tower procedurally.
///
/// Existing-objects mode:
///   Drag your existing peg GameObjects into "Existing Pegs" (in left-to-right
///   order) and your existing disk GameObjects into "Existing Disks" (in
///   bottom-to-top order: the largest first). Each peg and disk must already
///   have a HanoiPeg / HanoiDisk component respectively. The game re-stacks
///   them onto the left peg automatically when a run starts.
/// Procedural mode (fallback): leave the two arrays empty and the tower is
///   built at runtime instead.
///
/// Timer:
///   You have a countdown (set by timeLimit in the Inspector) that starts after
///   a short delay. If the timer reaches 0 before the puzzle is solved,
///   OnGameLost is fired instead of OnGameWon.
///
/// Interaction: click a peg to pick up the top disk, click a target peg to
/// move it. Moves follow classic Hanoi rules enforced automatically.
/// </summary>
public class HanoiGameManager : MonoBehaviour
{
    [Header("Existing Scene Objects (leave empty to use procedural generation)")]
    [Tooltip("The 3 peg GameObjects in left-to-right order, each with a HanoiPeg component.")]
    [SerializeField] private HanoiPeg[] existingPegs;

    [Tooltip("The 4 disk GameObjects bottom-to-top order (largest first), each with a HanoiDisk component.")]
    [SerializeField] private HanoiDisk[] existingDisks;

    [Header("Player Camera")]
    [Tooltip("Falls back to Camera.main if unset.")]
    [SerializeField] private Camera playerCamera;

    [Header("UI")]
    [SerializeField] private Canvas gameCanvas;
    [SerializeField] private TextMeshProUGUI timerText;
    [SerializeField] private TextMeshProUGUI statusText;
    [SerializeField] private TextMeshProUGUI moveCountText;

    [Header("Procedural Spawn (used only when Existing Scene Objects are empty)")]
    [Tooltip("World-space origin where the tower is created procedurally.")]
    [SerializeField] private Vector3 spawnOrigin = Vector3.zero;

    [Header("Timing")]
    [Tooltip("Seconds the player has to solve the puzzle.")]
    [SerializeField] private float timeLimit = 30f;

    [Header("Testing")]
    [Tooltip("If true, StartGame() is called automatically on scene start. Useful for isolated testing.")]
    [SerializeField] private bool autoStartOnAwake;

    [Header("Events")]
    public UnityEvent OnGameStarted;
    public UnityEvent OnGameWon;
    public UnityEvent OnGameLost;

    private const int DiskCount = 4;
    private const int PegCount = 3;
    private const float PegSpacing = 2.5f;
    private const float PegHalfHeight = 1.5f;
    private const float BaseHalfHeight = 0.1f;
    private const float DiskThickness = 0.15f;
    private const float PhaseDuration = 0.22f;
    private const float StartDelay = 0.8f;
    private const float EndDisplayDuration = 2.5f;

    private readonly List<Material> _runtimeMaterials = new List<Material>();
    private HanoiPeg[] _pegs;
    private GameObject _towerRoot;
    private HanoiPeg _selectedPeg;
    private float _timeRemaining;
    private int _moveCount;
    private bool _isPlaying;
    private bool _isAnimating;
    private bool _usingExistingObjects;
    private float _diskLayerHeight;

    // Cached environment geometry, measured once on the first run and reused
    // on every subsequent run so transforms aren't compounded by repeat
    // bounds reads (which would grow/shift the stack as the game is
    // replayed).
    private bool _geometryCached;
    private float _cachedDiskLayerHeight;
    private float _stackBaseOffsetFromPeg;

    private void Start()
    {
        if (autoStartOnAwake)
        {
            StartGame();
        }
    }

    /// <summary>
    /// Resets and begins a new game. Safe to call again after cleanup for follow-up runs.
    /// </summary>
    public void StartGame()
    {
        // Re-evaluated every run so the mode always reflects the current
        // Inspector setup.
        _usingExistingObjects = existingPegs != null && existingPegs.Length == PegCount &&
                                existingDisks != null && existingDisks.Length == DiskCount;

        if (_usingExistingObjects)
        {
            InitializeFromExistingObjects();
        }
        else
        {
            // Cleanup runs before building so a replay in procedural mode never leaves the
            // previous tower or its materials behind.
            CleanupTower();
            BuildTower();
        }

        // Selection, move count and timer are reset after the tower is rebuilt; _isPlaying stays
        // false so Update ignores input and the clock until the start delay has passed.
        _selectedPeg = null;
        _moveCount = 0;
        _timeRemaining = timeLimit;
        _isPlaying = false;
        _isAnimating = false;

        if (gameCanvas != null)
        {
            gameCanvas.gameObject.SetActive(true);
        }

        RefreshUI("Move all disks to the right peg!");
        OnGameStarted.Invoke();
        // The countdown starts only after StartDelay (0.8 s), so a 30 s limit gives the player
        // about 30.8 s of wall time after StartGame.
        StartCoroutine(BeginCountdownAfterDelay(StartDelay));
    }

    private void InitializeFromExistingObjects()
    {
        _pegs = existingPegs;

        foreach (HanoiPeg peg in _pegs)
        {
            peg.ClearStack();
        }

        List<HanoiDisk> diskList = new List<HanoiDisk>(existingDisks);
        // Sorted largest first regardless of Inspector order, so index 0 is always the bottom disk
        // and stacking never breaks the smaller-on-larger rule.
        diskList.Sort((a, b) => b.Size.CompareTo(a.Size));

        // Measured once on the first run and reused afterward — see the
        // cached geometry fields for why.
        if (!_geometryCached)
        {
            // Layer height is the vertical gap between the two largest disks' visual centers as
            // authored; with a single disk the renderer height is used instead.
            if (diskList.Count >= 2)
            {
                _cachedDiskLayerHeight = Mathf.Abs(diskList[1].VisualCenter.y - diskList[0].VisualCenter.y);
            }
            else
            {
                _cachedDiskLayerHeight = diskList[0].GetComponent<Renderer>().bounds.size.y;
            }

            // Offset of the bottom disk's center from the left peg's center, so every peg places
            // its bottom disk at the same relative height.
            _stackBaseOffsetFromPeg = diskList[0].VisualCenter.y - _pegs[0].VisualCenter.y;
            _geometryCached = true;
        }

        _diskLayerHeight = _cachedDiskLayerHeight;

        for (int i = 0; i < diskList.Count; i++)
        {
            // Pushing in sorted order leaves the smallest disk on top of the stack, where PeekDisk
            // returns it.
            _pegs[0].PushDisk(diskList[i]);
            diskList[i].SetVisualPosition(DiskTargetPosition(_pegs[0], i));
        }
    }

    private void BuildTower()
    {
        _towerRoot = new GameObject("HanoiTower");
        _towerRoot.transform.position = spawnOrigin;

        GameObject baseObj = GameObject.CreatePrimitive(PrimitiveType.Cube);
        baseObj.name = "Base";
        baseObj.transform.SetParent(_towerRoot.transform);
        baseObj.transform.position = spawnOrigin;
        // Base spans the outer pegs plus a margin: with 3 pegs, 2 * 2.5 + 3.5 = 8.5 units wide.
        float baseWidth = (PegCount - 1) * PegSpacing + 3.5f;
        baseObj.transform.localScale = new Vector3(baseWidth, BaseHalfHeight * 2f, 2.2f);
        baseObj.GetComponent<MeshRenderer>().material = CreateColorMaterial(new Color(0.28f, 0.22f, 0.17f));
        // The base collider is disabled so clicks pass through to pegs and disks instead of being
        // caught by the base.
        baseObj.GetComponent<Collider>().enabled = false;

        _diskLayerHeight = DiskThickness;

        _pegs = new HanoiPeg[PegCount];

        for (int i = 0; i < PegCount; i++)
        {
            // Pegs are centered on spawnOrigin: index 0, 1, 2 sit at x - 2.5, x, x + 2.5.
            float x = spawnOrigin.x + (i - 1) * PegSpacing;
            // A Unity cylinder primitive is 2 units tall at scale 1, so a y scale of PegHalfHeight
            // gives half height 1.5 and this puts the peg bottom on the base's top face.
            float y = spawnOrigin.y + BaseHalfHeight + PegHalfHeight;

            GameObject pegObj = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            pegObj.name = $"Peg_{i}";
            pegObj.transform.SetParent(_towerRoot.transform);
            pegObj.transform.position = new Vector3(x, y, spawnOrigin.z);
            pegObj.transform.localScale = new Vector3(0.2f, PegHalfHeight, 0.2f);
            pegObj.GetComponent<MeshRenderer>().material = CreateColorMaterial(new Color(0.65f, 0.55f, 0.4f));

            _pegs[i] = pegObj.AddComponent<HanoiPeg>();
            _pegs[i].Initialize(i);
        }

        // Center of the bottom disk, resting on the top face of the base.
        float diskSurfaceY = spawnOrigin.y + BaseHalfHeight + DiskThickness * 0.5f;
        _stackBaseOffsetFromPeg = diskSurfaceY - _pegs[0].VisualCenter.y;

        for (int order = 0; order < DiskCount; order++)
        {
            // Sizes run 4, 3, 2, 1 so the largest is created and pushed first.
            int size = DiskCount - order; // largest first
            int stackIndex = _pegs[0].DiskCount;
            HanoiDisk disk = CreateDisk(size, _pegs[0], stackIndex);
            _pegs[0].PushDisk(disk);
        }
    }

    private HanoiDisk CreateDisk(int size, HanoiPeg peg, int stackIndex)
    {
        // Diameter grows 0.22 per size step: size 1 is 0.67 wide, size 4 is 1.33.
        float diameter = 0.45f + size * 0.22f;

        GameObject diskObj = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        diskObj.name = $"Disk_size{size}";
        diskObj.transform.SetParent(_towerRoot.transform);

        // Cylinder y scale of half the thickness gives a disk exactly DiskThickness (0.15) tall.
        diskObj.transform.localScale = new Vector3(diameter, DiskThickness * 0.5f, diameter);

        HanoiDisk disk = diskObj.AddComponent<HanoiDisk>();
        disk.Initialize(size);
        disk.SetVisualPosition(DiskTargetPosition(peg, stackIndex));

        return disk;
    }

    private void CleanupTower()
    {
        // Only runs in the procedural fallback path — calling this when the
        // player supplied their own pre-built scene objects would destroy
        // scene-authored geometry, which it must never do.
        if (_towerRoot != null)
        {
            Destroy(_towerRoot);
            _towerRoot = null;
        }

        foreach (Material mat in _runtimeMaterials)
        {
            if (mat != null) Destroy(mat);
        }

        _runtimeMaterials.Clear();
        _pegs = null;
    }

    private Vector3 DiskTargetPosition(HanoiPeg peg, int stackLevel)
    {
        // Y uses _stackBaseOffsetFromPeg (measured visual-center offset of the
        // bottom disk from the peg's visual center) plus one layer height per
        // stack level.
        return new Vector3(
            peg.VisualCenter.x,
            peg.VisualCenter.y + _stackBaseOffsetFromPeg + stackLevel * _diskLayerHeight,
            peg.VisualCenter.z);
    }

    private IEnumerator BeginCountdownAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        _isPlaying = true;
    }

    private void Update()
    {
        // Nothing ticks until the start delay ends, and nothing ticks after a win or loss sets
        // _isPlaying to false.
        if (!_isPlaying) return;

        _timeRemaining -= Time.deltaTime;

        if (timerText != null)
        {
            // Rounded up so the display shows 1 until the time actually runs out, and clamped so
            // it never shows a negative number.
            timerText.text = Mathf.CeilToInt(Mathf.Max(0f, _timeRemaining)).ToString();
        }

        if (_timeRemaining <= 0f)
        {
            _isPlaying = false;
            HandleGameLost();
            return;
        }

        // The timer keeps running during a move animation, but clicks are ignored until the disk
        // lands so the stacks cannot change mid-move.
        if (_isAnimating) return;

        if (Mouse.current == null || !Mouse.current.leftButton.wasPressedThisFrame) return;

        ProcessInput();
    }

    private void ProcessInput()
    {
        Camera cam = playerCamera != null ? playerCamera : Camera.main;
        if (cam == null) return;

        Ray ray = cam.ScreenPointToRay(Mouse.current.position.ReadValue());

        if (!Physics.Raycast(ray, out RaycastHit hit)) return;

        HanoiPeg clickedPeg = hit.collider.GetComponent<HanoiPeg>();

        if (clickedPeg == null)
        {
            HanoiDisk clickedDisk = hit.collider.GetComponent<HanoiDisk>();
            if (clickedDisk != null)
            {
                clickedPeg = FindOwnerPeg(clickedDisk);
            }
        }

        if (clickedPeg == null) return;

        HandlePegClick(clickedPeg);
    }

    private HanoiPeg FindOwnerPeg(HanoiDisk disk)
    {
        foreach (HanoiPeg peg in _pegs)
        {
            if (peg.PeekDisk() == disk) return peg;
        }
        return null;
    }

    private void HandlePegClick(HanoiPeg clicked)
    {
        if (_selectedPeg == null)
        {
            if (!clicked.HasDisks)
            {
                RefreshUI("That peg is empty — pick one with a disk");
                return;
            }

            _selectedPeg = clicked;
            HanoiDisk selectedDisk = clicked.PeekDisk();
            selectedDisk.SetSelected(true);
            HighlightValidPegs(selectedDisk);
            RefreshUI("Disk selected — click the destination peg");
            return;
        }

        // Clicking the selected peg again cancels the selection instead of moving onto itself.
        if (_selectedPeg == clicked)
        {
            _selectedPeg.PeekDisk().SetSelected(false);
            ClearPegHighlights();
            _selectedPeg = null;
            RefreshUI("Selection cancelled");
            return;
        }

        HanoiDisk diskToMove = _selectedPeg.PeekDisk();

        if (clicked.CanAccept(diskToMove))
        {
            diskToMove.SetSelected(false);
            ClearPegHighlights();
            HanoiPeg sourcePeg = _selectedPeg;
            // Selection is cleared before the animation so a click after it lands starts a fresh
            // selection.
            _selectedPeg = null;

            StartCoroutine(AnimateMove(diskToMove, sourcePeg, clicked));
        }
        else
        {
            RefreshUI("Can't place a larger disk on a smaller one!");
        }
    }

    private void HighlightValidPegs(HanoiDisk selectedDisk)
    {
        if (_pegs == null) return;

        foreach (HanoiPeg peg in _pegs)
        {
            if (peg == _selectedPeg) continue;

            bool valid = peg.CanAccept(selectedDisk);
            peg.SetHighlighted(true, valid);
        }
    }

    private void ClearPegHighlights()
    {
        if (_pegs == null) return;

        foreach (HanoiPeg peg in _pegs)
        {
            peg.SetHighlighted(false);
        }
    }

    private IEnumerator AnimateMove(HanoiDisk disk, HanoiPeg from, HanoiPeg to)
    {
        _isAnimating = true;

        // Popped before the animation, so the disk belongs to no peg while it travels and
        // FindOwnerPeg cannot resolve clicks on it.
        from.PopDisk();

        // Lift the disk above the top of the first peg with two layers of
        // clearance before carrying it across.
        float liftY = _pegs[0].GetComponent<Renderer>().bounds.max.y + _diskLayerHeight * 2f;

        Vector3 startPos = disk.VisualCenter;
        Vector3 endPos = DiskTargetPosition(to, to.DiskCount);
        Vector3 liftPos = new Vector3(startPos.x, liftY, startPos.z);
        Vector3 crossPos = new Vector3(endPos.x, liftY, endPos.z);

        yield return StartCoroutine(LerpVisualPosition(disk, startPos, liftPos, PhaseDuration));
        yield return StartCoroutine(LerpVisualPosition(disk, liftPos, crossPos, PhaseDuration));
        yield return StartCoroutine(LerpVisualPosition(disk, crossPos, endPos, PhaseDuration));

        // Snapped to the exact target so easing and frame timing leave no drift before the disk
        // joins the new stack.
        disk.SetVisualPosition(endPos);
        to.PushDisk(disk);

        _moveCount++;
        _isAnimating = false;

        // A win is checked only after the last disk lands; if the timer ran out during the
        // animation the loss has already been handled.
        if (_isPlaying) CheckWinCondition();
    }

    private IEnumerator LerpVisualPosition(HanoiDisk disk, Vector3 from, Vector3 to, float duration)
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = EaseInOut(Mathf.Clamp01(elapsed / duration));
            disk.SetVisualPosition(Vector3.Lerp(from, to, t));
            yield return null;
        }

        disk.SetVisualPosition(to);
    }

    private static float EaseInOut(float t)
    {
        // Smoothstep: 0 at t = 0, 0.5 at t = 0.5, 1 at t = 1, with zero slope at both ends.
        return t * t * (3f - 2f * t);
    }

    private void CheckWinCondition()
    {
        // Solved when every disk sits on the rightmost peg; the rule check on each move guarantees
        // they are in order.
        if (_pegs[PegCount - 1].DiskCount == DiskCount)
        {
            _isPlaying = false; // Stop the timer the instant the puzzle is solved.
            HandleGameWon();
        }
        else
        {
            RefreshUI($"Moves: {_moveCount} — Keep going!");
        }
    }

    private void HandleGameWon()
    {
        if (statusText != null)
        {
            statusText.text = $"Solved in {_moveCount} moves! Well done!";
        }

        Debug.Log($"[HanoiGame] Player won in {_moveCount} moves.");
        StartCoroutine(FinishSequence(EndDisplayDuration, true));
    }

    private void HandleGameLost()
    {
        if (_selectedPeg != null && _selectedPeg.HasDisks)
        {
            _selectedPeg.PeekDisk().SetSelected(false);
        }

        ClearPegHighlights();
        _selectedPeg = null;

        if (statusText != null)
        {
            statusText.text = "Time's up! Try again next time.";
        }

        Debug.Log("[HanoiGame] Player lost — time ran out.");
        StartCoroutine(FinishSequence(EndDisplayDuration, false));
    }

    private IEnumerator FinishSequence(float delay, bool won)
    {
        yield return new WaitForSeconds(delay);

        if (gameCanvas != null)
        {
            gameCanvas.gameObject.SetActive(false);
        }

        // Never tear down scene-authored objects — only the procedurally
        // built fallback tower is cleaned up here (see StartGame).
        if (!_usingExistingObjects)
        {
            CleanupTower();
        }

        // Events fire only after the end message has been shown for EndDisplayDuration and the
        // canvas is hidden.
        if (won)
        {
            OnGameWon.Invoke();
        }
        else
        {
            OnGameLost.Invoke();
        }
    }

    private void RefreshUI(string message)
    {
        if (statusText != null) statusText.text = message;
        if (moveCountText != null) moveCountText.text = $"Moves: {_moveCount}";
        if (timerText != null) timerText.text = Mathf.CeilToInt(Mathf.Max(0f, _timeRemaining)).ToString();
    }

    private Material CreateColorMaterial(Color color)
    {
        Material mat = new Material(Shader.Find("Universal Render Pipeline/Lit"));
        mat.color = color;
        _runtimeMaterials.Add(mat);
        return mat;
    }

    private void OnDestroy()
    {
        foreach (Material mat in _runtimeMaterials)
        {
            if (mat != null) Destroy(mat);
        }
        _runtimeMaterials.Clear();
    }
}
