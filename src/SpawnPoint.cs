using UnityEngine;

/// <summary>
/// Trigger on each object tagged "spawnPoint". Only ships count as occupants.
/// </summary>
public class SpawnPoint : MonoBehaviour
{
    public bool isOccupied;

    private void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<Player>())
            isOccupied = true;
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.GetComponent<Player>())
            isOccupied = false;
    }
}
