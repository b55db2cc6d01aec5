/*
 * Connects to Photon at start-up. A join request sets the player name from the login field and
 * joins a random room, or creates one for up to 10 players when the random join fails. On joining,
 * it swaps the login screen for the game screen and network-instantiates the player ship at a free
 * spawn point.
 */
using UnityEngine;
using UnityEngine.UI;

public class NetworkManager : MonoBehaviour {

    public static NetworkManager Instance;

    public GameObject loginScreen, gamescreen, versionInfo;

    public InputField loginField;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Debug.LogError("NetworkManager już istnieje!");
        }
    }

    private void Start()
    {
        // One string serves as both the displayed version and the game version passed to
        // ConnectUsingSettings.
        string version = "0.14";
        versionInfo.GetComponent<Text>().text = "v." + version;
        PhotonNetwork.autoJoinLobby = false;
        PhotonNetwork.autoCleanUpPlayerObjects = true;
        PhotonNetwork.ConnectUsingSettings(version);
    }

    public void JoinRoom()
    {
        PhotonNetwork.playerName = loginField.text;
        PhotonNetwork.JoinRandomRoom();
    }

    public void OnPhotonRandomJoinFailed()
    {
        RoomOptions roomOptions = new RoomOptions();
        roomOptions.MaxPlayers = 10;
        PhotonNetwork.CreateRoom(null, roomOptions, null);
    }

    public void OnJoinedRoom()
    {  
        loginScreen.SetActive(false);
        gamescreen.SetActive(true);

        var spawnPosition = PlayerManager.instance.GetSpawnPosition();
        PhotonNetwork.Instantiate("playerObj", spawnPosition.position, spawnPosition.rotation, 0);
    }
}
