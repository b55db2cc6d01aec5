/*
 * Shared single instance that picks a random free spawn point for ships joining or respawning, and
 * logs how many spawn points are occupied.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerManager : MonoBehaviour {

    public static PlayerManager instance;

    void Awake() {
        if (instance == null) {
            instance = this; //zabezpieczenie przed 2 playerManagerem
        }
        else {
            Debug.Log("double PLayerManager!");
        }

    }

    public Transform GetSpawnPosition(){
        var spawns = GameObject.FindGameObjectsWithTag("spawnPoint");
        var freeSpawns = new List<Transform>();
        
        foreach (var spawn in spawns) {
            if(!spawn.GetComponent<SpawnPoint>().isOccupied) {
                freeSpawns.Add(spawn.transform);
            }
        }

        Debug.Log("occupied spawns: "+(spawns.Length- freeSpawns.Count));

        Debug.Log("RESPAWNED");

        // Integer Random.Range excludes its upper bound, so every free spawn can be chosen. At
        // least one must exist, or indexing the empty list throws.
        return freeSpawns[Random.Range(0, freeSpawns.Count)];
    }
}
