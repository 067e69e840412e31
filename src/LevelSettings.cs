using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The level layouts, and the platform of the level in play. Levels past the last layout start the
/// layouts again with each definition's next platform.
/// </summary>
public class LevelSettings : MonoBehaviour
{
    private static LevelSettings instance;
    private bool destroyed = false;

    [Header("Levels")]
    [Space(10)]
    public List<LevelDefinition> levels = new List<LevelDefinition>();

    [HideInInspector]
    public int currentLevel;
    [HideInInspector]
    public int levelMultiplyer = 1;
    [HideInInspector]
    public GameLevel lastGameObject;

    public static LevelSettings Instance
    {
        get
        {
            if (instance == null)
            {
                var inst = FindObjectOfType<LevelSettings>();
                if (inst != null && !inst.destroyed)
                    instance = inst;
            }

            return instance;
        }
        private set
        {
            instance = value;
        }
    }

    public void SummonLevelAtPosition(int level)
    {
        SummonLevel(level, transform.position);
    }

    /// <summary>
    /// The next level's platform stands at the current one's nextLevelPos. The old platform goes
    /// once the 3 s camera flight has reached the new one.
    /// </summary>
    public void LoadNextLevel()
    {
        GameLevel oldPlatform = lastGameObject;
        SummonLevel(currentLevel + 1, oldPlatform.nextLevelPos.position);
        Destroy(oldPlatform.gameObject, 3f);
    }

    /// <summary>
    /// Brings back the trains of the platform in play that were blown up or broken.
    /// </summary>
    public void ResummonTrains()
    {
        foreach (TracksMovement train in lastGameObject.trains)
        {
            train.gameObject.SetActive(true);
        }
    }

    private void SummonLevel(int level, Vector3 position)
    {
        LevelDefinition definition = levels[level % levels.Count];
        GameLevel platform = definition.platforms[(level / levels.Count) % definition.platforms.Length];

        lastGameObject = Instantiate(platform, position, platform.transform.rotation);
        lastGameObject.levelIndex = level;
        currentLevel = level;
    }
}
