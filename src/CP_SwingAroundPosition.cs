/*
 * Moves the object back and forth around its starting world position. Each axis is eased between
 * minus and plus its range. currentTime runs between about -duration and +duration, and it
 * reverses direction whenever it passes either end.
 */
using UnityEngine;

class CP_SwingAroundPosition : MonoBehaviour
{
	private Transform _cachedTransform;
	
	private Vector3 _cachedPosition;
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
		_cachedPosition = _cachedTransform.position;
	}
	
	void Update()
	{
		if (_cachedTransform == null) return;

		if (currentTime > duration || currentTime < -duration) {
			moveDirection *= -1f;
		}
		
		currentTime += Time.deltaTime * moveDirection;
		// Clamping slightly past ±duration lets the overshoot trigger the reversal check on the
		// next frame.
		currentTime = Mathf.Clamp (currentTime, -duration - 0.05f, duration + 0.05f);
		
		// -duration maps to 0, 0 to the start position at 0.5, and +duration to 1.
		ratio = 0.5f + currentTime / duration * 0.5f;
		
		float xOffset = MathUtils.ease (-xRange, xRange, ratio, moveType);
		float yOffset = MathUtils.ease (-yRange, yRange, ratio, moveType);
		float zOffset = MathUtils.ease (-zRange, zRange, ratio, moveType);
		
		_cachedTransform.position = _cachedPosition + new Vector3 (xOffset, yOffset, zOffset);
	}
}
