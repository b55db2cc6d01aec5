/*
 * Destroys this impact object despawnTime seconds after it starts, using a coroutine begun in
 * Start.
 */
using UnityEngine;

public class WoodImpactScript : MonoBehaviour {

    public float despawnTime;

    // Use this for initialization
    void Start () {
        StartCoroutine(DespawnTimer());
	}

    System.Collections.IEnumerator DespawnTimer() {
        yield return new WaitForSeconds(despawnTime);
        Destroy(gameObject);
    }

}
