/*
 * Rocks the object's rotation back and forth around its starting Euler angles. Each axis is eased
 * between minus and plus its range. currentTime runs between about -duration and +duration, and it
 * reverses direction whenever it passes either end.
 */
using UnityEngine;

class CP_SwingAroundAxis : MonoBehaviour
{
	private Transform _cachedTransform;
	
	private Vector3 _cachedRotation;
	public float xRange;
	public float yRange;
	public float zRange;
	public float duration;
	public MathUtils.EaseType moveType;

	private float currentTime;
	
	private float moveDirection = 1f;
	private float ratio = 0.5f;
	
	void Start()
	{
		_cachedTransform = transform;
		_cachedRotation = _cachedTransform.rotation.eulerAngles;
	}
	
	void Update()
	{
		if (_cachedTransform == null) return;

		if (currentTime > duration || currentTime < -duration) {
			moveDirection *= -1f;
		}
		
		currentTime += Time.deltaTime * moveDirection;
		// The clamp sits slightly beyond ±duration, so time can overshoot enough for the check
		// above to flip the direction on the next frame.
		currentTime = Mathf.Clamp (currentTime, -duration - 0.05f, duration + 0.05f);
		
		// Maps time to ease progress: -duration gives 0 (-range), 0 gives 0.5, and +duration gives
		// 1 (+range).
		ratio = 0.5f + currentTime / duration * 0.5f;
		
		float xOffset = MathUtils.ease (-xRange, xRange, ratio, moveType);
		float yOffset = MathUtils.ease (-yRange, yRange, ratio, moveType);
		float zOffset = MathUtils.ease (-zRange, zRange, ratio, moveType);
		
		_cachedTransform.rotation = Quaternion.Euler (_cachedRotation + new Vector3 (xOffset, yOffset, zOffset));
	}
}
