/*
 * Drives a player ship. On the owning client, FixedUpdate reads sail and turn input, passes
 * turning and movement to ShipMovementScript, and swings the camera hook, which Start parents to
 * the ship, within 30 degrees of the heading. Remote copies are instead eased toward the pose
 * received in OnPhotonSerializeView, which also carries the three sails' states. Respawn runs a
 * timed sequence: it restores health, moves the ship to a free spawn point, resets the sails, and
 * re-enables input, colliders and dynamics in stages.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    Vector2 lastMove = new Vector2();

    public GameObject model;

    private PhotonView photonView;

    GameObject cameraHook;

    private Rigidbody m_rigidbody;
    private Vector3 realPosition;
    private Quaternion realRotation;
    Sail[] sails;

    public enum TurnControl
    {
        Left = -1, Right = 1, None = 0
    }

    public enum SailControl
    {
        SetSail = 1, UnsetSail = -1, None = 0
    }

    private SailControl sailCtrl;

    PlayerCannonController m_playerCannonController;

    ShipMovementScript m_shipMovement;

    /// <summary>
    /// Stays false until the first stream packet arrives for a remote ship. That packet snaps the
    /// ship to its pose and shows it.
    /// </summary>
    bool hasReceivedFirstData = false;

    [SerializeField]
    private float respawnTime = 3;

    private bool inputEnabled = true;

    [SerializeField]
    private List<PositionLimiter> positionLimiters = new List<PositionLimiter>();

    private void Start()
    {
        // Only the owner's ship takes the scene's CameraHook as a child, centred on the ship.
        if (photonView.isMine)
        {

            cameraHook = GameObject.Find("CameraHook");
            if(cameraHook != null)
            {
                cameraHook.transform.parent = gameObject.transform;
                cameraHook.transform.localPosition = new Vector3(0, 0, 0);
            }
        }
    }

    void Awake()
    {
        sails = GetComponents<Sail>();
        m_shipMovement = GetComponent<ShipMovementScript>();
        photonView = GetComponent<PhotonView>();
        m_rigidbody = GetComponent<Rigidbody>();
        m_playerCannonController = GetComponent<PlayerCannonController>();
    }

    void FixedUpdate()
    {
        
        // The own ship's colliders and model are turned on at its first physics step; a remote
        // ship stays hidden until its first pose arrives.
        if (!model.activeSelf && photonView.isMine)
        {
            GetComponent<BoxCollider>().enabled = true;
            GetComponent<CapsuleCollider>().enabled = true;
            model.SetActive(true);
        }

        if (photonView.isMine && inputEnabled)
        {
            // GetTurnChange must run before MoveCamera in the same step, because MoveCamera reads
            // the currentTurn it stores.
            UpdateSailState();

            m_shipMovement.Turn(GetTurnChange());
            m_shipMovement.Move();

            MoveCamera();

            // These checks clamp the hook's yaw to 0..30 or 330..360 degrees, with 180 splitting
            // the two sides. Unity reports angles in 0..360, so 40 is pulled back to 30 and 300 to
            // 330.
            if (cameraHook.transform.localRotation.eulerAngles.y > 30)
            {
                if (cameraHook.transform.localRotation.eulerAngles.y < 180)
                {
                    cameraHook.transform.localRotation = Quaternion.Euler(0, 30, 0);
                }
            }
            if (cameraHook.transform.localRotation.eulerAngles.y < 330)
            {
                if (cameraHook.transform.localRotation.eulerAngles.y > 180)
                {
                    cameraHook.transform.localRotation = Quaternion.Euler(0, 330, 0);
                }
            }
        }
        else if (!photonView.isMine && inputEnabled)
        {
            // Each physics step closes 10% of the remaining gap, so a 1-unit gap shrinks to 0.9,
            // then 0.81.
            transform.position = Vector3.Lerp(transform.position, realPosition, 0.1f);
            transform.rotation = Quaternion.Lerp(transform.rotation, realRotation, 0.1f);
        }

        // Pitch and roll are reset to zero every physics step on every client, keeping only the
        // yaw.
        gameObject.transform.localRotation = Quaternion.Euler(0.0f, gameObject.transform.localEulerAngles.y, 0.0f);

    }

    internal void DisableInput()
    {
        inputEnabled = false;
    }

    internal void EnableInput()
    {
        inputEnabled = true;
    }

    /// <summary>
    /// While turning, the hook rotates 1 degree per physics step in the turn direction, and
    /// FixedUpdate clamps it afterwards. With no turn, it steps 1 degree back toward 0 from either
    /// side.
    /// </summary>
    private void MoveCamera()
    {
        var oldY = cameraHook.transform.rotation.eulerAngles.y;

        if (currentTurn == TurnControl.Right)
        {
            cameraHook.transform.Rotate(0, 1, 0);
        }
        if (currentTurn == TurnControl.Left)
        {
            cameraHook.transform.Rotate(0, -1, 0);
        }
        if (currentTurn == TurnControl.None)
        {
            if (cameraHook.transform.localRotation.eulerAngles.y != 0)
            {
                if (cameraHook.transform.localRotation.eulerAngles.y > 329)
                {
                    if (cameraHook.transform.localRotation.eulerAngles.y < 360)
                    {
                        cameraHook.transform.Rotate(0, 1, 0);
                    }
                }
                if (cameraHook.transform.localRotation.eulerAngles.y > 0)
                {
                    if (cameraHook.transform.localRotation.eulerAngles.y < 31)
                    {
                        cameraHook.transform.Rotate(0, -1, 0);
                    }
                }
                // Within 1 degree of zero, for example 0.4 or 359.7, the yaw snaps to exactly 0.
                // This stops 1-degree steps from swinging back and forth across 0.
                if (cameraHook.transform.localRotation.eulerAngles.y > 359 || cameraHook.transform.localRotation.eulerAngles.y < 1)
                {
                    cameraHook.transform.localRotation = Quaternion.Euler(0, 0, 0);
                }
            }
        }
    }

    TurnControl currentTurn;

    private TurnControl GetTurnChange()
    {
        TurnControl turn;
        // Left wins when both turn buttons are held.
        if (Input.GetButton("inputTurnLeft"))
        {
            turn = TurnControl.Left;
        }
        else if (Input.GetButton("inputTurnRight"))
        {
            turn = TurnControl.Right;
        }
        else
        {
            turn = TurnControl.None;
        }

        currentTurn = turn;

        return turn;
    }

    /// <summary>
    /// Nothing happens while any sail is blocked. Setting fills the first furled, unblocked sail in
    /// array order, and dropping furls the last expanded, unblocked one, so sails close in reverse
    /// of the order they open.
    /// </summary>
    private void UpdateSailState()
    {
        if (sails.Any(x => x.isBlocked))
            return;

        sailCtrl = SailControl.None;

        if (Input.GetButtonDown("inputSetSail"))
        {
            sailCtrl = SailControl.SetSail;
            Sail.SetSail(sails.FirstOrDefault(x => x.isExpanded == false && x.isBlocked == false));
        }
        else if (Input.GetButtonDown("inputUnsetSail"))
        {
            sailCtrl = SailControl.UnsetSail;
            Sail.DropSail(sails.LastOrDefault(x => x.isExpanded == true && x.isBlocked == false));
        }

    }

    public void Respawn()
    {
        StartCoroutine(_respawn());
    }

    IEnumerator _respawn()
    {
        // Position limiters stay off from here until wezAktywujSeKolajderyPoCzasie turns them back
        // on, covering both the respawn wait and the settling delay.
        positionLimiters.ForEach(x => x.enabled = false);
        yield return new WaitForSeconds(respawnTime);

        GetComponent<ShipHealthScript>().Reset();

        var spawn = PlayerManager.instance.GetSpawnPosition();
        transform.position = spawn.position;
        transform.rotation = spawn.rotation;
        EnableInput();

        m_playerCannonController.EnableInput();

        // Velocities are cleared so the ship does not carry its old motion to the spawn point.
        m_rigidbody.velocity = new Vector3();
        m_rigidbody.useGravity = false;
        m_rigidbody.angularVelocity = new Vector3();

        sails.ToList().ForEach(x => x.resetSail());


        // The body stays kinematic with Y frozen for 0.07 seconds. wezAktywujSeKolajderyPoCzasie
        // then enables both colliders and makes it dynamic again.
        m_rigidbody.isKinematic = true;
        m_rigidbody.constraints = RigidbodyConstraints.FreezePositionY;

        StartCoroutine(wezAktywujSeKolajderyPoCzasie());

    }

    IEnumerator wezAktywujSeKolajderyPoCzasie()
    {
        yield return new WaitForSeconds(0.07f);
        GetComponent<CapsuleCollider>().enabled = true;
        GetComponent<BoxCollider>().enabled = true;
        m_rigidbody.isKinematic = false;

        positionLimiters.ForEach(x => x.enabled = true);
    }

    /// <summary>
    /// Writes and reads must match in order and type: position, rotation, then the transition
    /// states of sails 0, 1 and 2. The ship therefore needs at least three sails. A received state
    /// above zero passes true to setSailState.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            //We own this player: send the others our data
            stream.SendNext(transform.position);
            stream.SendNext(transform.rotation);
            stream.SendNext(sails[0].GetSailTransition);
            stream.SendNext(sails[1].GetSailTransition);
            stream.SendNext(sails[2].GetSailTransition);
        }
        else
        {
            //Network player, receive data
            realPosition = (Vector3)stream.ReceiveNext();
            realRotation = (Quaternion)stream.ReceiveNext();

            sails[0].setSailState((Sail.SailTransitionalState)stream.ReceiveNext() > 0);
            sails[1].setSailState((Sail.SailTransitionalState)stream.ReceiveNext() > 0);
            sails[2].setSailState((Sail.SailTransitionalState)stream.ReceiveNext() > 0);

            // The first packet places the remote ship directly at its pose instead of easing from
            // where it was instantiated, then turns on its colliders and model.
            if (!hasReceivedFirstData)
            {
                hasReceivedFirstData = true;
                transform.position = realPosition;
                transform.rotation = realRotation;
                GetComponent<BoxCollider>().enabled = true;
                GetComponent<CapsuleCollider>().enabled = true;
                model.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Picks uniformly among spawnPoint-tagged objects whose SpawnPoint is not occupied. Integer
    /// Random.Range excludes its upper bound, so at least one free spawn must exist.
    /// </summary>
    public Transform GetSpawnPosition()
    {
        var spawns = GameObject.FindGameObjectsWithTag("spawnPoint");
        var freeSpawns = new List<Transform>();

        foreach (var spawn in spawns)
        {
            if (!spawn.GetComponent<SpawnPoint>().isOccupied)
            {
                freeSpawns.Add(spawn.transform);
            }
        }

        return freeSpawns[Random.Range(0, freeSpawns.Count)];
    }
}
