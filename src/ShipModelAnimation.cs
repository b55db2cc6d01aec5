/*
 * Tilts shipModel's Z rotation to -5 at a linear speed. On completion it rocks the model without
 * end between there and 10 in ping-pong. Without a shipModel the first tween never starts, so the
 * callback never fires.
 */
using UnityEngine;

public class ShipModelAnimation : MonoBehaviour {

    [SerializeField]
    private GameObject shipModel;

    void Start () {
	    if(shipModel)
		iTween.RotateTo(
            shipModel, 
            iTween.Hash(
                "z", -5f,
                "speed", 4.1f,
                "easeType", iTween.EaseType.linear,
                "oncomplete", "onInitialShakeComplete",
                "oncompletetarget", gameObject
            )
        );
	}

    /// <summary>
    /// Named in the first tween's oncomplete and called by iTween through gameObject, so renaming
    /// it breaks the loop.
    /// </summary>
    void onInitialShakeComplete () {
        iTween.RotateTo(
            shipModel, 
            iTween.Hash(
                "z", 10f,
                "speed", 4.1f,
                "looptype", iTween.LoopType.pingPong,
                "easeType", iTween.EaseType.linear
            )
        );
	}
	
	void Update () {
	    
	}
}
