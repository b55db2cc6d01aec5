/*
 * Keeps a reload timer for one cannon. Update counts Cooldown down every frame, Fire resets it to
 * baseCooldown, and ReadyToFire is true once it drops below zero. Side lets a controller fire one
 * group of cannons at a time.
 */
using UnityEngine;

public class CannonScript : MonoBehaviour
{
    [SerializeField]
    private CannonSide side;

    public CannonSide Side
    {
        get
        {
            return side;
        }
    }

    [SerializeField]
    private float baseCooldown = 2;

    [SerializeField]
    private GameObject projectilePrefab;

    private Rigidbody m_parentRigidbody;
    private PhotonView m_photonView;

    public float Cooldown { get; set; }

    public bool ReadyToFire
    {
        get
        {
            // The test is strictly below zero. With baseCooldown 2, a cannon fired now reports
            // ready on the first frame after 2 seconds have passed.
            return Cooldown < 0;
        }
    }

    public enum CannonSide
    {
        Front, Left, Right
    }

    private void Awake()
    {
        m_parentRigidbody = GetComponentInParent<Rigidbody>();
        m_photonView = GetComponent<PhotonView>();
    }

    private void Update()
    {
        Cooldown -= Time.deltaTime;
    }

    public void Fire()
    {
        Cooldown = baseCooldown;
    }
}
