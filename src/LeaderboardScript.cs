/*
 * Keeps a single shared leaderboard and writes it into the Text components under this object.
 * Player instances add and remove themselves, and every score change calls RefreshScoreList, which
 * sorts by current score and fills the texts in child order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardScript : MonoBehaviour {

    public static LeaderboardScript instance;

    public Text playerScoreText;

    public List<PlayerData> playerData = new List<PlayerData>();

    public class PlayerData
    {
        public Player player { get; set; }
        public string name { get; set; }
    }
    
    /// <summary>
    /// The first instance becomes the shared one. A later one only logs an error and cannot be
    /// reached through instance.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Debug.LogError("double LeaderboardScript!");
        }
    }

    public void AddPlayer(Player newPlayer)
    {
        var data = new PlayerData { player = newPlayer, name = newPlayer.gameObject.name };

        if (!playerData.Contains(data))
        {
            playerData.Add(data);
        }

        RefreshScoreList();
    }

    public void Remove(Player leavingPlayer)
    {
        var deletedPlayerData = playerData.SingleOrDefault(x => x.player == leavingPlayer);

        if(deletedPlayerData != null)
        {
            // Removing a player redraws the board, so that the player's text goes with them.
            playerData.Remove(deletedPlayerData);
            RefreshScoreList();
        }
    }

    public void RefreshScoreList()
    {
        int i = 0;
        // Sorts descending by current score, so scores 3, 7 and 5 fill the first three texts as 7,
        // 5, 3.
        playerData = playerData.OrderByDescending(o => o.player.Scores).ToList();
        foreach(Text text in transform.GetComponentsInChildren<Text>())
        {
            if(playerData.Count > i)
            {
                text.text = playerData[i].name + ": " + playerData[i].player.Scores.ToString() + " best: "+ playerData[i].player.BestScores.ToString();
                text.color = playerData[i].player.playerMaterial.color;
                i++;
            }
            else
            {
                // Surplus texts are blanked. With 10 texts and 4 players, the last 6 show nothing.
                text.text = string.Empty;
            }
        }
    }
}
