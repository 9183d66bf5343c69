using UnityEngine;

/// <summary>
/// Scriptable configuration defining how many cubes light up per level.
/// Create one via Assets &gt; Create &gt; Quiz &gt; MemoryGameConfig.
/// Designed so more levels can be added later by simply extending the
/// levels array — no other code changes required.
/// </summary>
[CreateAssetMenu(fileName = "MemoryGameConfig", menuName = "Quiz/MemoryGameConfig")]
public class MemoryGameConfig : ScriptableObject
{
    /// <summary>
    /// Each entry's cubesToLight sets the count for that level; the defaults raise it by one per
    /// level, from 2 to 5.
    /// </summary>
    [Tooltip("One entry per level. Array length determines the total number of levels.")]
    public MemoryLevelConfig[] levels = new MemoryLevelConfig[]
    {
        new MemoryLevelConfig { cubesToLight = 2 },
        new MemoryLevelConfig { cubesToLight = 3 },
        new MemoryLevelConfig { cubesToLight = 4 },
        new MemoryLevelConfig { cubesToLight = 5 },
    };
}
