using UnityEngine;

/// <summary>
/// One level of the memory game, as listed in <see cref="MemoryGameConfig"/>.
/// </summary>
[System.Serializable]
public class MemoryLevelConfig
{
    [Tooltip("How many cells light up in this level's sequence.")]
    public int cubesToLight;
}
