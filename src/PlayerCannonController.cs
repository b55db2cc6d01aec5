/*
 * Fires the ship's cannons one side at a time over the network. For the owner, Update maps the
 * Left, Right and Up arrows to the Left, Right and Front sides. If a cannon on that side is ready,
 * it sends RPCFireCannons to all clients and restarts the cooldown of that side. Each client, the
 * sender included, then spawns projectiles locally at that side's cannons and plays a shot sound.
 * DisableInput and EnableInput only gate the key handling.
 */
using System.Linq;
using UnityEngine;

public class PlayerCannonController : MonoBehaviour
{
    CannonScript[] cannons;
    PhotonView m_photonView;

    [SerializeField]
    private AudioSource cannonAudioSource;

    SoundManager soundManager;

    Rigidbody m_parentRigidbody;


    [SerializeField]
    private GameObject projectilePrefab;

    private bool inputEnabled = true;

    private void Awake()
    {
        // Only cannons that are active at Awake are collected, and only once.
        cannons = GetComponentsInChildren<CannonScript>(false);
        m_photonView = GetComponent<PhotonView>();
        soundManager = SoundManager.instance;
        m_parentRigidbody = GetComponent<Rigidbody>();
    }

    private void Update()
    {
        if (inputEnabled && m_photonView.isMine)
        {
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                // One ready cannon on a side is enough to fire the whole side.
                if (cannons.Where(x => x.Side == CannonScript.CannonSide.Left && x.ReadyToFire).Count() > 0)
                {

                    // The first cannon's euler angles become the rotation of every projectile in
                    // the volley, and the ship's velocity is passed on to them.
                    m_photonView.RPC("RPCFireCannons", PhotonTargets.All,
                        CannonScript.CannonSide.Left,
                        transform.position,
                        cannons.ToList().First(x => x.Side == CannonScript.CannonSide.Left).transform.eulerAngles,
                        m_parentRigidbody.velocity,
                        m_photonView.owner.ID
                    );
                    // Every cannon on the side restarts its cooldown, ready or not, so the side
                    // reloads together.
                    cannons.ToList().Where(x => x.Side == CannonScript.CannonSide.Left).ToList().ForEach(x => x.Fire());
                }

            }

            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                if (cannons.Where(x => x.Side == CannonScript.CannonSide.Right && x.ReadyToFire).Count() > 0)
                {
                    m_photonView.RPC("RPCFireCannons", PhotonTargets.All,
                        CannonScript.CannonSide.Right,
                        transform.position,
                        cannons.ToList().First(x => x.Side == CannonScript.CannonSide.Right).transform.eulerAngles,
                        m_parentRigidbody.velocity,
                        m_photonView.owner.ID
                    );
                    cannons.ToList().Where(x => x.Side == CannonScript.CannonSide.Right).ToList().ForEach(x => x.Fire());
                }

            }

            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                if (cannons.Where(x => x.Side == CannonScript.CannonSide.Front && x.ReadyToFire).Count() > 0)
                {
                    m_photonView.RPC("RPCFireCannons", PhotonTargets.All,
                        CannonScript.CannonSide.Front,
                        transform.position,
                        cannons.ToList().First(x => x.Side == CannonScript.CannonSide.Front).transform.eulerAngles,
                        m_parentRigidbody.velocity,
                        m_photonView.owner.ID
                    );
                    cannons.ToList().Where(x => x.Side == CannonScript.CannonSide.Front).ToList().ForEach(x => x.Fire());
                }

            }
        }
    }

    [PunRPC]
    void RPCFireCannons(CannonScript.CannonSide side, Vector3 position, Vector3 rotation, Vector3 parentVelocity, int ownerId)
    {
        // Projectiles are plain local instances on each client, placed at that client's own copy
        // of each cannon.
        var cannonList = cannons.Where(x => x.Side == side).Select(x => x.transform);
        foreach (var cannon in cannonList)
        {
            var projectileScript = Instantiate(projectilePrefab, cannon.position, Quaternion.Euler(rotation)).GetComponent<ProjectileScript>();
            // The third argument is the owner ID followed by the projectile's position text, the
            // kind of string ProjectileManager.RemoveProjectile looks projectiles up by.
            projectileScript.Initialize(ownerId, parentVelocity, ownerId.ToString() + projectileScript.transform.position.ToString(), gameObject);
        }

        // The sound variant depends on ownership: 0 for this client's own shots, 2 for other
        // ships'.
        if (m_photonView.isMine)
        {
            SoundManager.instance.ShootBall(ref cannonAudioSource, 0);
        }
        else
        {
            SoundManager.instance.ShootBall(ref cannonAudioSource, 2);
        }
    }

    /// <summary>
    /// Firing RPCs from other clients still arrive while this is off. PlayerController's _respawn
    /// calls EnableInput again.
    /// </summary>
    internal void DisableInput()
    {
        inputEnabled = false;
    }

    internal void EnableInput()
    {
        inputEnabled = true;
    }
}
