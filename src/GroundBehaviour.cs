using DG.Tweening;
using UnityEngine;

/// <summary>
/// Lifts a movable platform and lowers it again, over and over, from where it stood when added.
/// </summary>
public class GroundBehaviour : MonoBehaviour
{
    private Vector3 groundStart;

    private void Awake()
    {
        groundStart = transform.position;
    }

    public void SetPlatformInMotion(float height, float time, Ease ease)
    {
        ResetGround();
        transform.DOMoveY(groundStart.y + height, time).SetEase(ease).SetLoops(-1, LoopType.Yoyo);
    }

    public void ResetGround()
    {
        transform.DOKill();
        transform.position = groundStart;
    }
}
