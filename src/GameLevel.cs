/*
 * Holds the scene references for one level: tracks, trains, queue positions and a platform.
 * OnEnable records the platform's start position and renderers, so it must run before
 * ResetPlatform or AnimatePlatform. AnimatePlatform first resets the platform: it stops tweens,
 * moves the platform back, zeroes the trains' progress, and restarts motion through AddPlatform.
 * It then runs a coroutine that tints the platform yellow, spawns GameManager's platform ragdoll
 * and flashes the screen. GetEmptyTrack returns the index of the first track that is neither taken
 * nor headed to, or -1.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class GameLevel : MonoBehaviour
{
    [HideInInspector]
    public int levelIndex;

    public GameObject activeElements;
    public GameObject streetLight;
    public Transform carStartPos;
    public Transform middlePos;
    public Transform cameraPos;

    public RailTrack[] tracks;
    public Light spotlight;
    public TracksMovement[] trains;
    public Transform[] carStartQueuePositions;
    [HideInInspector]
    public List<GameObject> carQueue;

    public GameObject[] parkingSpaces;

    public Animator barricadeAnimator;

    public GameObject platform;

    public GameObject singleTrack;
    public GameObject doubleTrack;
    public GameObject tripleTrack;

    public Transform nextLevelPos;

    public RailTrack middleTrack;
    public RailTrack outerSecondTrack;
    public RailTrack tripleInnerTrack;

    private static float FlashAnimTime = 0.8f;

    private IEnumerator platformAnimRoutine;

    private Renderer[] renderers;
    private List<Color> originalColors;
    public Vector3 platformStart;

    public bool movablePlatform;

    public float platformJumpHeight;
    public float platformJumpTime;
    public Ease jumpEaseType;

    public void AddPlatform()
    {
        if (movablePlatform)
        {
            // Adds the components only if they are missing, so repeated resets do not stack
            // duplicates.
            if (platform.GetComponent<GroundBehaviour>() == null)
            {
                platform.AddComponent<GroundBehaviour>();
            }

            if (platform.GetComponent<MeshCollider>() == null)
            {
                platform.AddComponent<MeshCollider>();
            }

            // Unity requires a mesh collider to be convex before it can act as a trigger.
            platform.GetComponent<MeshCollider>().convex = true;
            platform.GetComponent<MeshCollider>().isTrigger = true;

            platform.GetComponent<GroundBehaviour>().SetPlatformInMotion(platformJumpHeight, platformJumpTime, jumpEaseType);
        }
    }

    private void OnEnable()
    {
        platformStart = platform.transform.position;
        // Keeps the platform's X and Z but forces Y to a fixed height, whatever its scene
        // position.
        platformStart.y = -5.47f;

        // Only renderers on the platform object itself are collected, not those on its children.
        renderers = platform.GetComponents<Renderer>();
    }

    private IEnumerator AnimPlatformCoroutine()
    {
        // Colors are stored on the first flash, before any tint, in the same renderer and material
        // order as the loop below, so materialIndex pairs each material with its own original.
        if (originalColors == null)
        {
            originalColors = new List<Color>();

            foreach (Renderer renderer in renderers)
            {
                foreach (Material material in renderer.materials)
                {
                    originalColors.Add(material.color);
                }
            }
        }

        float flashAnimTime = FlashAnimTime;
        int materialIndex = 0;
        while (flashAnimTime > 0)
        {
            // Reset every frame so that each frame's pass lines up with originalColors from the
            // start.
            materialIndex = 0;
            flashAnimTime -= Time.deltaTime;
            float progress = flashAnimTime / FlashAnimTime;

            foreach (Renderer renderer in renderers)
            {
                foreach (Material material in renderer.materials)
                {
                    // The blend factor rises from 0 to 1. At 0.4 s of the 0.8 s flash, for
                    // example, each material sits halfway between its original colour and yellow.
                    material.color = Color.Lerp(originalColors[materialIndex], new Color(0.91f, 0.91f, 0.1f, 1), 1 - progress);
                    ++materialIndex;
                }
            }

            yield return null;
        }

        Instantiate(GameManager.Instance.platformRagDoll, platform.transform.position, platform.transform.rotation, GameManager.Instance.ragdollParent);

        GameManager.Instance.FlashFadeIn(Color.yellow, 2f, 1f);
        yield return new WaitForSeconds(2.5f);

        yield return null;
    }

    public void ResetPlatform()
    {
        if (movablePlatform)
        {
            platform.GetComponent<GroundBehaviour>().ResetGround();
        }

        // The tween is killed before the position is set, so a running jump cannot pull the
        // platform away from platformStart.
        platform.transform.DOKill();
        platform.transform.position = platformStart;

        foreach (var train in trains)
        {
            train.speedCurveTime = 0;
            train.currentRailSegmentRatio = 0;
            train.currentRailSegmentIndex = 0;
        }

        AddPlatform();
    }

    public void AnimatePlatform()
    {
        ResetPlatform();

        // Stops a flash that is already running, so two coroutines do not tint the same materials
        // at once.
        if (platformAnimRoutine != null)
        {
            StopCoroutine(platformAnimRoutine);
        }
        platformAnimRoutine = AnimPlatformCoroutine();
        StartCoroutine(platformAnimRoutine);
    }

    public int GetEmptyTrack()
    {
        for (int i = 0; i < tracks.Length; ++i)
        {
            if (!tracks[i].isTaken && !tracks[i].isHeadedTo)
            {
                return i;
            }
        }
        return -1;
    }

}
