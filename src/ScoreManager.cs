/*
 * Keeps the first ScoreManager in a static instance and logs an error for any duplicate.
 */
using UnityEngine;

public class ScoreManager : MonoBehaviour
{
	public static ScoreManager instance;

	private void Awake()
	{
		if (instance == null)
			instance = this;
		else
			Debug.LogError("double ScoreManager!");
	}

    public void OnJoinedRoom()
    {

    }

    void Start () {
        
    }
	
	void Update () {
        
    }
}
