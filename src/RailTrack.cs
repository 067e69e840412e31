using UnityEngine;

/// <summary>
/// A rail and its ordered points. A parking space's track runs from the car start to the space;
/// a train's track is a loop.
/// </summary>
public class RailTrack : MonoBehaviour
{
    public bool isTaken;
    public bool isHeadedTo;

    public Transform[] points;
}
