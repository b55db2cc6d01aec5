/*
 * Holds a networked player's identity, colour and scores. When Photon instantiates it, it takes
 * the sender's nickname and ID, picks a material by ID, colours its sails and registers with the
 * leaderboard. Destroying it unregisters it.
 */
using System.Linq;
using UnityEngine;

public class Player : MonoBehaviour {

    [SerializeField]
    private Material[] playerMaterials;
    public int ID { get; private set; }

    private int scores = 0;
    public int Scores
    {
        get
        {
            return scores;
        }
        set {
            scores = value;
            // BestScores only rises, and every assignment redraws the leaderboard, so
            // LeaderboardScript.instance must exist by then.
            BestScores = Mathf.Max(BestScores, scores);
            LeaderboardScript.instance.RefreshScoreList();
        }
    }

    private int bestScores = 0;
    public int BestScores
    {
        get
        {
            return bestScores;
        }
        set
        {
            bestScores = value;
        }
    }

    public Material playerMaterial;

    private void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        gameObject.name = info.sender.NickName;
        ID = info.sender.ID;
        // Materials cycle by ID: with 4 materials, ID 6 gets index 2.
        playerMaterial = playerMaterials[ID % playerMaterials.Length];
        GetComponents<Sail>().ToList().ForEach(x => x.SetColor(playerMaterial));
        LeaderboardScript.instance.AddPlayer(this);
    }

    private void OnDestroy()
    {
        LeaderboardScript.instance.Remove(this);
    }
}
