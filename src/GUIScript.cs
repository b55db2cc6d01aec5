/*
 * Draws a debug overlay with Photon's detailed connection state, and once the client has joined a
 * room, the room's player count and ping. Pressing Escape quits the application.
 */
using UnityEngine;

public class GUIScript : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }

    private void OnGUI()
    {
        GUILayout.Label(PhotonNetwork.connectionStateDetailed.ToString());
        if (PhotonNetwork.connectionStateDetailed == ClientState.Joined) { 
            GUILayout.Label("players: "+ PhotonNetwork.room.PlayerCount.ToString());
            GUILayout.Label("PING: "+PhotonNetwork.GetPing().ToString());
        }
    }
}
