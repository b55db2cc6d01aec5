/*
 * Each frame, snaps the object's height back to zero once it drifts more than threshhold from it.
 * For example, y = 0.15 becomes 0, while y = 0.05 is left alone.
 */
using UnityEngine;

public class PositionLimiter : MonoBehaviour {

    float baseYValue;

    [SerializeField]
    float threshhold = 0.1f;

	void Awake () {
	}

    private void Start()
    {
        baseYValue = transform.position.y;
    }

    void Update () {
        if (Mathf.Abs(transform.position.y) > threshhold){
            transform.position -= new Vector3(0f, transform.position.y, 0);
        }
	}
}
