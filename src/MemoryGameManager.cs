using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

/// <summary>
/// Runs the memory test: each level of the config lights a random sequence of cells, then the
/// player clicks the cells back in the same order. One wrong cell fails the whole game.
/// </summary>
public class MemoryGameManager : MonoBehaviour
{
    [Header("Setup")]
    [Tooltip("Levels played in order.")]
    [SerializeField] private MemoryGameConfig config;
    [Tooltip("The clickable cells on the memory plate; their order gives their index.")]
    [SerializeField] private MemoryButtonController[] cells;

    [Header("Player Camera")]
    [Tooltip("Falls back to Camera.main if unset.")]
    [SerializeField] private Camera playerCamera;

    [Header("Timing")]
    [Tooltip("Pause before each level's sequence is shown (seconds).")]
    [SerializeField] private float levelStartDelay = 1f;
    [Tooltip("How long each cell of the sequence stays lit (seconds).")]
    [SerializeField] private float lightDuration = 0.6f;
    [Tooltip("Dark gap between two lit cells, so a cell lit twice reads as two flashes (seconds).")]
    [SerializeField] private float lightGap = 0.3f;
    [Tooltip("How long the cells show Correct after a level is repeated right (seconds).")]
    [SerializeField] private float levelCompleteDisplay = 1f;

    [Header("Events")]
    public UnityEvent OnGameComplete;
    public UnityEvent OnGameFailed;

    private readonly List<int> _sequence = new List<int>();
    private int _inputIndex;
    private bool _levelDone;

    public void StartGame()
    {
        StopAllCoroutines();
        for (int i = 0; i < cells.Length; i++)
        {
            cells[i].Initialize(i);
        }
        StartCoroutine(RunGame());
    }

    private IEnumerator RunGame()
    {
        foreach (MemoryLevelConfig level in config.levels)
        {
            yield return new WaitForSeconds(levelStartDelay);

            _sequence.Clear();
            for (int i = 0; i < level.cubesToLight; i++)
            {
                int cell = Random.Range(0, cells.Length);
                _sequence.Add(cell);
                cells[cell].SetState(MemoryButtonState.Pressed);
                yield return new WaitForSeconds(lightDuration);
                cells[cell].SetState(MemoryButtonState.Idle);
                yield return new WaitForSeconds(lightGap);
            }

            _inputIndex = 0;
            _levelDone = false;
            SetCellsInteractable(true);
            // A wrong cell fails the game in HandleCellClick, which also stops this coroutine.
            yield return new WaitUntil(() => _levelDone);

            yield return new WaitForSeconds(levelCompleteDisplay);
            SetCellsState(MemoryButtonState.Idle);
        }

        OnGameComplete.Invoke();
    }

    private void Update()
    {
        if (Mouse.current == null || !Mouse.current.leftButton.wasPressedThisFrame) return;

        Camera cam = playerCamera != null ? playerCamera : Camera.main;
        if (cam == null) return;

        Ray ray = cam.ScreenPointToRay(Mouse.current.position.ReadValue());
        if (!Physics.Raycast(ray, out RaycastHit hit)) return;

        // Cells take clicks only while the player repeats a sequence.
        MemoryButtonController cell = hit.collider.GetComponent<MemoryButtonController>();
        if (cell == null || !cell.IsInteractable) return;

        HandleCellClick(cell);
    }

    private void HandleCellClick(MemoryButtonController cell)
    {
        if (cell.Index != _sequence[_inputIndex])
        {
            cell.SetState(MemoryButtonState.Wrong);
            SetCellsInteractable(false);
            StopAllCoroutines();
            OnGameFailed.Invoke();
            return;
        }

        cell.SetState(MemoryButtonState.Pressed);
        _inputIndex++;

        if (_inputIndex == _sequence.Count)
        {
            SetCellsInteractable(false);
            SetCellsState(MemoryButtonState.Correct);
            _levelDone = true;
        }
    }

    private void SetCellsInteractable(bool interactable)
    {
        foreach (MemoryButtonController cell in cells)
        {
            cell.IsInteractable = interactable;
        }
    }

    private void SetCellsState(MemoryButtonState state)
    {
        foreach (MemoryButtonController cell in cells)
        {
            cell.SetState(state);
        }
    }
}
