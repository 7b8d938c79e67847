using UnityEngine;

public class Delay : MonoBehaviour {
	private bool isDelayActive = false;
	public float delayTime = 1f; 
	
	void OnEnable()
	{
		if (!isDelayActive)
		{
			gameObject.SetActiveRecursively(false);
			Invoke("DelayFunc",delayTime);
		}
	}
	
	void OnDisable()
	{
		if (isDelayActive)
		{
			isDelayActive = false;
		}
	}
	
	private void DelayFunc()
	{
		// The flag is set before activating, so the OnEnable this triggers doesn't start the delay
		// again.
		isDelayActive = true;
		gameObject.SetActiveRecursively(true);
	}
	
	public void SetDelayTime(float time)
	{
		// A pending DelayFunc is cancelled so only the new delay time applies.
		CancelInvoke();
		this.delayTime = time;
		OnEnable();
	}
}
