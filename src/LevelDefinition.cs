using UnityEngine;

/// <summary>
/// MonoBehaviour so the platform list is set per level in the Inspector.
/// </summary>
public class LevelDefinition : MonoBehaviour
{
    /// <summary>
    /// Public so Unity serializes it; unassigned arrays deserialize empty, not null.
    /// </summary>
    public GameLevel[] platforms;

    /// <summary>
    /// The parked cars that clear the level.
    /// </summary>
    public int numberOfParkings;
}
