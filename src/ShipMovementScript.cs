using System.Linq;
using UnityEngine;

/// <summary>
/// Turns the local ship and drives it forward, faster for each raised sail.
/// </summary>
public class ShipMovementScript : MonoBehaviour
{
    [SerializeField]
    private float turnSpeed = 45;

    [SerializeField]
    private float speedPerSail = 5;

    private Rigidbody m_rigidbody;
    private Sail[] sails;

    private void Awake()
    {
        m_rigidbody = GetComponent<Rigidbody>();
        sails = GetComponents<Sail>();
    }

    public void Turn(PlayerController.TurnControl turn)
    {
        // Left is -1, so it turns the heading down; None keeps it.
        transform.Rotate(0, (int)turn * turnSpeed * Time.deltaTime, 0);
    }

    public void Move()
    {
        // No sail up, no headway.
        m_rigidbody.velocity = transform.forward * speedPerSail * sails.Count(x => x.isExpanded);
    }
}
