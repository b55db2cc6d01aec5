/*
 * Flies a networked cannonball and reports its first hit on a ship. OnEnable launches it along
 * transform.right with gravity off, then turns gravity back on after baseGravityCooldown.
 * Initialize adds the firing ship's velocity and registers the projectile with ProjectileManager
 * under ProjectileID. Only the master client turns a trigger contact into a hit RPC, and
 * ProjectileID is later used to remove it.
 */
using UnityEngine;
using System.Collections;

public class ProjectileScript : MonoBehaviour
{
	public int OwnerID { get; private set; }
    public string ProjectileID { get; private set; }

    [SerializeField]
    private float projectileVelocity;

    [SerializeField]
    private float baseGravityCooldown;

    private Rigidbody m_rigidbody;
    private Vector3 realPosition;
    private Quaternion realRotation;
    private PhotonView photonView;
    private bool projectileAlreadyHit;
    
    private GameObject OwnerObject;

    private void Awake()
	{
		// Cached here because OnEnable, which runs right after Awake, already needs the rigidbody.
		m_rigidbody = GetComponent<Rigidbody>();
	}

    private void OnEnable()
    {
        m_rigidbody.useGravity = false;
        m_rigidbody.velocity = transform.right * projectileVelocity;
        StartCoroutine(EnableGravity());
    }

    private IEnumerator EnableGravity()
    {
        // Until this delay ends the shot flies in a straight line at projectileVelocity.
        yield return new WaitForSeconds(baseGravityCooldown);
        m_rigidbody.useGravity = true;
    }

    private void Update()
	{
        // Falling below y = -1 counts as a miss, so the manager entry is removed before the object
        // goes.
        if (transform.position.y < -1f)
        {
            ProjectileManager.Instance.RemoveProjectile(ProjectileID);
            Destroy(gameObject);
        }
	}

    

	private void OnTriggerEnter(Collider other)
    {
        // Only the master client decides hits, so each hit is sent once. The flag keeps a second
        // trigger from the same shot from hitting again.
        if (!PhotonNetwork.isMasterClient || projectileAlreadyHit)
        {
            return;
        }

        if (other.gameObject == OwnerObject)
        {
            return;
        }

        ShipHealthScript health = other.GetComponent<ShipHealthScript>();
        if (health)
        {
            projectileAlreadyHit = true;

            // Damage per shot is fixed at 55; the RPC carries OwnerID so the killer can be
            // credited.
            health.CallRPCHit(55f, transform.position, transform.rotation, OwnerID, ProjectileID);
        }
    }

    internal void Initialize(int ownerId, Vector3 parentVelocity, string projectileId, GameObject owner)
    {
        OwnerID = ownerId;
        OwnerObject = owner;
        ProjectileID = projectileId;
        // Adds to the launch velocity from OnEnable, so shots keep the firing ship's motion.
        m_rigidbody.velocity += parentVelocity;

        ProjectileManager.Instance.RegisterProjectile(this);
    }
}
