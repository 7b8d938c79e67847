/*
 * Holds its object inactive for delayTime seconds after each enable and then reactivates it,
 * tracking with delayElapsed whether the wait is done.
 */
using UnityEngine;

public class Delay : MonoBehaviour {
	private bool delayElapsed = false;
	public float delayTime = 1f; 
	
	void OnEnable()
	{
		if (!delayElapsed)
		{
			gameObject.SetActiveRecursively(false);
			Invoke("DelayFunc",delayTime);
		}
	}
	
	void OnDisable()
	{
		if (delayElapsed)
		{
			// Resetting here makes the next enable wait again.
			delayElapsed = false;
		}
	}
	
	private void DelayFunc()
	{
		delayElapsed = true;
		gameObject.SetActiveRecursively(true);
	}
	
	public void SetDelayTime(float time)
	{
		// Cancelling first keeps an earlier pending reactivation from firing.
		CancelInvoke();
		this.delayTime = time;
		OnEnable();
	}
}
