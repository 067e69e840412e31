using UnityEngine;

/// <summary>
/// One piece of a ragdoll, coloured like what was broken.
/// </summary>
public class RagdollBit : MonoBehaviour
{
    public void SetStartColor(Color color)
    {
        GetComponent<Renderer>().material.color = color;
    }
}
