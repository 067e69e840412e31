/*
 * Spins a rigidbody around its local X axis while the up or down arrow is held. It also passes the
 * spin, scaled down and clamped, to a material property read by a motion-vector shader.
 */
using UnityEngine;

public class ExampleWheelController : MonoBehaviour
{
    private Rigidbody m_Rigidbody;

    public float acceleration;
    public Renderer motionVectorRenderer;

    private void Start()
    {
        m_Rigidbody = GetComponent<Rigidbody>();
        // Raised so torque can keep spinning the wheel up to 100 rad/s, which is the value the
        // motion amount below is divided by.
        m_Rigidbody.maxAngularVelocity = 100f;
    }

    private void Update()
    {
        if (Input.GetKey(KeyCode.UpArrow))
        {
            m_Rigidbody.AddRelativeTorque(new Vector3(-1f * acceleration, 0f, 0f), ForceMode.Acceleration);
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            m_Rigidbody.AddRelativeTorque(new Vector3(1f * acceleration, 0f, 0f), ForceMode.Acceleration);
        }

        // Pass the angular velocity to the material for the motion vector shader
        float motionAmount = -m_Rigidbody.angularVelocity.x / 100f;

        if (motionVectorRenderer)
        {
            // For example, an angular velocity of -40 gives 0.4, which is clamped to 0.25.
            motionVectorRenderer.material.SetFloat(Uniforms._MotionAmount, Mathf.Clamp(motionAmount, -0.25f, 0.25f));
        }
    }

    static class Uniforms
    {
        /// <summary>
        /// The property ID is computed once, so each SetFloat call uses an integer instead of a
        /// string lookup.
        /// </summary>
        internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
    }
}
