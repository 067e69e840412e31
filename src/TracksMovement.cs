using System;
using UnityEngine;

/// <summary>
/// Moves a car or a train along the points of its track. A car stops at the end and reports it;
/// a train starts its loop again.
/// </summary>
public class TracksMovement : MonoBehaviour
{
    public RailTrack track;
    public bool isCar = true;
    public bool isLoco;

    [HideInInspector]
    public int parkingSpaceIndex;

    [Header("Speed")]
    [Space(10)]
    public float speed = 8f;
    // Multiplies speed over speedCurveTime, the seconds since the start of the track.
    public AnimationCurve speedCurve = new AnimationCurve(new Keyframe(0, 1));
    [HideInInspector]
    public float speedCurveTime;

    [HideInInspector]
    public int currentRailSegmentIndex;
    [HideInInspector]
    public float currentRailSegmentRatio;

    public Action<TracksMovement> finishedMovement;
    public Action<TracksMovement> onCrash;

    private bool finished;

    private void Update()
    {
        if (track == null || finished)
        {
            return;
        }

        Transform[] points = track.points;
        // A loop has a segment back from the last point to the first.
        int segments = isCar ? points.Length - 1 : points.Length;

        speedCurveTime += Time.deltaTime;
        float distance = speed * speedCurve.Evaluate(speedCurveTime) * Time.deltaTime;

        while (true)
        {
            Vector3 from = points[currentRailSegmentIndex].position;
            Vector3 to = points[(currentRailSegmentIndex + 1) % points.Length].position;
            float length = Vector3.Distance(from, to);
            float left = (1 - currentRailSegmentRatio) * length;

            if (distance < left)
            {
                currentRailSegmentRatio += length > 0 ? distance / length : 1;
                transform.position = Vector3.LerpUnclamped(from, to, currentRailSegmentRatio);
                return;
            }

            distance -= left;
            currentRailSegmentRatio = 0;
            currentRailSegmentIndex++;

            if (currentRailSegmentIndex >= segments)
            {
                currentRailSegmentIndex = 0;

                if (isCar)
                {
                    transform.position = to;
                    finished = true;

                    if (finishedMovement != null)
                    {
                        finishedMovement(this);
                    }
                    return;
                }
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        TracksMovement train = other.GetComponent<TracksMovement>();

        // Only a car on its way meets trains: a queued car has no track, a parked one is finished.
        if (!isCar || track == null || finished || train == null || train.isCar)
        {
            return;
        }

        if (CurrentCarManager.Instance.GetCurrentCarDefinition().canDestroyTrains)
        {
            GameObject ragdoll = train.isLoco ? BoltManager.Instance.trainLocomotiveRagdoll : BoltManager.Instance.trainCartRagdoll;
            Instantiate(ragdoll, train.transform.position, train.transform.rotation, GameManager.Instance.ragdollParent);
            train.gameObject.SetActive(false);
            return;
        }

        if (onCrash != null)
        {
            onCrash(this);
        }
    }
}
