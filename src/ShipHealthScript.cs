/*
 * Tracks a ship's health and spreads every hit to all clients. Only the owning client turns
 * collisions into hits. Projectiles call CallRPCHit from the master client. CallRPCHit decides
 * locally whether the hit kills and sends ApplyRemoteHit to every client, and each client
 * subtracts the damage and runs Die when needed. Die credits the killer's score, frees the
 * rigidbody, disables input and colliders, and asks PlayerController to respawn.
 */
using UnityEngine;
using System.Linq;

public class ShipHealthScript : MonoBehaviour
{
    [SerializeField]
    private AudioSource hitAudioSource;

    public GameObject particleEffect;

    [SerializeField]
    private Rigidbody m_rigidbody;

    private PlayerController m_playerController;

    private PlayerCannonController m_playerCannonController;

    private PhotonView m_photonView;

    [SerializeField]
    private float currentHealth;

    [SerializeField]
    public float baseHealth = 200;

    public float BaseHealth
    {
        get { return baseHealth; }
        set { baseHealth = value; }
    }

    private void OnEnable()
    {
        Health = baseHealth;
    }

    public float Health
    {
        get { return currentHealth; }
        // Health is capped at baseHealth but has no lower bound, so it can go negative.
        set { currentHealth = Mathf.Min(value, baseHealth); }
    }

    private void Awake()
    {
        m_rigidbody = GetComponent<Rigidbody>();
        m_playerController = GetComponent<PlayerController>();
        m_playerCannonController = GetComponent<PlayerCannonController>();
        m_photonView = GetComponent<PhotonView>();
        Health = baseHealth;
    }
    
    private void OnCollisionEnter(Collision collision)
    {
        var otherShip = collision.gameObject.GetComponent<ShipHealthScript>();

        // A ship-to-ship hit goes through CollideShips. Any other contact on the owning client
        // deals baseHealth × 10 damage, e.g. 2000 for 200 base health, which is more than a full
        // tank.
        if (otherShip != null && m_photonView.isMine)
        {
            CollideShips(collision, otherShip);
        }

        else if (!m_photonView.isMine)
        {
            return;
        }

        else
        {
            CallRPCHit(baseHealth * 10f, collision.contacts[0].point, collision.transform.rotation, -1, null);
        }
    }

    private void CollideShips(Collision collision, ShipHealthScript otherShip)
    {
        var averagePoint = new Vector3();
        // Averages the contact points, e.g. contacts at (0,0,0) and (2,0,0) give (1,0,0), so both
        // ships show the effect at one spot.
        collision.contacts.ToList().ForEach(x => averagePoint += x.point);
        averagePoint /= collision.contacts.Length;
            
        // Both ships take the same damage, the impulse magnitude times 6. The owner ID -2
        // separates ramming from the -1 used for other collisions.
        CallRPCHit(collision.impulse.magnitude * 6, averagePoint, collision.transform.rotation, -2, null);
        otherShip.CallRPCHit(collision.impulse.magnitude * 6, averagePoint, collision.transform.rotation, -2, null);
    }
    
    internal void CallRPCHit(float damage, Vector3 position, Quaternion rotation, int ownerID, string projectileID)
    {
        
        
        if (IsDead)
            return;

        Debug.Log("Damage: " + damage);
        // willDie is worked out on the caller and sent along, so receivers run Die even if their
        // own copy of Health differs.
        var willDie = Health <= damage;
        m_photonView.RPC("ApplyRemoteHit", PhotonTargets.All, damage, willDie, position, rotation, ownerID, projectileID);
    }

    [PunRPC]
    private void ApplyRemoteHit(float damage, bool willDie, Vector3 hitPosition, Quaternion hitRotation, int bulletOwner, string projectileId)
    {
        Debug.Log("Received ApplyRemoteHit");

        if (IsDead)
            return;

        // Damage is applied on every client, including the sender, because the RPC targets
        // PhotonTargets.All.
        Health -= damage;

        if (willDie || Health <= 0f)
        {
            Die(bulletOwner);
        }

		CreateHitParticles(hitPosition, hitRotation);

		if(hitAudioSource != null)
		SoundManager.instance.PlayHit (ref hitAudioSource);

        // The projectile that caused the hit is dropped from the manager on every client; hits
        // from collisions pass null here.
        ProjectileManager.Instance.RemoveProjectile(projectileId);
    }
	
	private void CreateHitParticles(Vector3 hitPosition, Quaternion hitRotation)
	{
        Instantiate(particleEffect, hitPosition, hitRotation);
	}

	private void Die(int bulletOwner)
	{
        Debug.Log("Died! Killer ID: " + bulletOwner);
		var bulletOwnerPlayer = 
            LeaderboardScript.instance.playerData
                .SingleOrDefault(x => x.player.ID == bulletOwner);

        if (bulletOwnerPlayer != null)
        {
            bulletOwnerPlayer.player.Scores++;
            Debug.Log("bulletOwnerPlayer.score++");
        }

        // Setting health to -baseHealth keeps IsDead true, so any hits before the respawn are
        // ignored.
        Health = -baseHealth;

		// Stop ship from moving
		m_rigidbody.velocity = Vector3.zero;
		m_rigidbody.useGravity = true;
		m_rigidbody.constraints = RigidbodyConstraints.None;
		m_playerController.DisableInput();
		m_playerCannonController.DisableInput();

		if(hitAudioSource != null)
		if(hitAudioSource.isPlaying)
			hitAudioSource.Stop();

		if(hitAudioSource != null)
		SoundManager.instance.PlayDestroy (ref hitAudioSource);

		GetComponent<CapsuleCollider>().enabled = false;
		GetComponent<BoxCollider>().enabled = false;
		// Respawn
		m_playerController.Respawn();
	}

    private bool IsDead
    {
        get { return Health <= 0; }
    }

    /// <summary>
    /// Restores full health and clears the Player component's score.
    /// </summary>
    public void Reset()
    {
        Health = baseHealth;
        GetComponent<Player>().Scores = 0;
    }
}
