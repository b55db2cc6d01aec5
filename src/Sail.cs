/*
 * Folds and unfolds a sail by tweening its model's Y scale between 0.2 and 1. A Cooldown coroutine
 * drives each toggle. It starts the tween, blocks further toggles for cooldownTime, and only then
 * flips isExpanded. DropSail and SetSail both start the same toggle, and GetSailTransition reads
 * the two flags to tell a finished state from one in progress.
 */
using UnityEngine;
using System.Collections;

public class Sail : MonoBehaviour
{
	public enum SailTransitionalState
	{
		Folded = -1,
		Unfolded = 1,
		UnsetSail = -2,
		SetSail = 2
	}

	public SailTransitionalState GetSailTransition {
		get
		{
			// While blocked, isExpanded still holds the old value. So blocked and expanded means
			// folding, and blocked and not expanded means unfolding.
			if (isExpanded && !isBlocked)
				return SailTransitionalState.Unfolded;
			else if(isExpanded && isBlocked)
				return SailTransitionalState.UnsetSail;
			else if(!isExpanded && !isBlocked)
				return SailTransitionalState.Folded;
			else
				return SailTransitionalState.SetSail;
		}
	}

    [SerializeField]
    private GameObject sailModel;

    [SerializeField]
    private float cooldownTime = 1f;

	public bool isExpanded { get; private set; }

	public bool isBlocked { get; private set; }

	private IEnumerator Cooldown()
	{
		// The tween targets the opposite of the current state right away; the flag catches up
		// after the wait.
		setSailState(!isExpanded);

		isBlocked = true;
		yield return new WaitForSeconds(cooldownTime);
		isExpanded = !isExpanded;
		isBlocked = false;
	}

	public static void DropSail(Sail s)
    {
        if (s == null)
            return;
		
		// A call made during a cooldown is ignored, not queued.
		if(!s.isBlocked)
			s.StartCoroutine(s.Cooldown());
    }

    public static void SetSail(Sail s)
    {
        if (s == null)
            return;
		
		if(!s.isBlocked)
			s.StartCoroutine(s.Cooldown());
    }

    internal void setSailState(bool expanded)
    {
        iTween.ScaleTo(
            sailModel,
            iTween.Hash(
                "y", expanded ? 1f : 0.2f,
                "easeType", "easeInOutExpo"
            )
        );
    }

    internal void resetSail()
    {
        // Snaps the sail folded with no tween or wait, so the flags and the model scale agree at
        // once.
        isBlocked = false;
        isExpanded = false;
        var scale = sailModel.transform.localScale;
        scale.y = 0.2f;
        sailModel.transform.localScale = scale;
    }

	public void SetColor(Material mat)
	{
		sailModel.GetComponentInChildren<MeshRenderer>().material = mat;
	}
}
