/*
 * Turns a two-finger pinch into a zoom rate clamped between two limits and exposes it as a 0 to 1
 * scale. On the first multi-touch frame it records the ratio of the current rate to the finger
 * distance; later moves scale the rate by the new distance. When fewer than two touches remain and
 * no test stage is set, the record is cleared. Test stages above 1 feed random positions instead
 * of touches.
 */
using UnityEngine;

public class CP_ZoomInOut : MonoBehaviour 
{
	Vector3 mFirstMultiTouch0 = Vector3.zero;
	
	Vector3 mFirstMultiTouch1 = Vector3.zero;
	
	float mOneDistanceValue = 0.0f;
	
	float mZoomRate = 1;
	
	float mScale = 1;
	
	public float m_kZoomOutLimit = 10;
	
	public float m_kZoomOutNormal = 100;
	
	public float m_kZoomInLimit = 100;

	private float mTestTime = 5; 

	private float mTestStartTime = 0;

	private int mTestStage = 1;
	
	
	
	void Start()
	{
		// The normal value equals the in-limit by default, so the scale starts at 1.
		this.mZoomRate = this.m_kZoomOutNormal;
		
		this.CalculateScale();
	}
	
	void Update()
	{
		if(Input.touchCount > 1 || mTestStage > 1)
		{
			Vector3 pos0 = Vector3.zero;
			Vector3 pos1 = Vector3.zero;
			
			TouchPhase phase0 = TouchPhase.Canceled;
			TouchPhase phase1 = TouchPhase.Canceled;

		// 当使用设备触摸
		if(Input.touchCount > 1)
		{
			pos0 = Input.GetTouch(0).position;
			pos1 = Input.GetTouch(1).position;
			
			phase0 = Input.GetTouch(0).phase;
			phase1 = Input.GetTouch(1).phase;
		}
		// 测试时模拟缩放事件（随机方向）
		else
		{
			pos0 = Random.insideUnitSphere * 10;
			pos1 = Random.insideUnitSphere * 10;
				// In the simulated case only stage 3 and above count as movement; stage 2 only
				// records the start.
				if( mTestStage > 2)
				{
			phase0 = TouchPhase.Moved;
			phase1 = TouchPhase.Moved;
				}
		}
			
			// 记录
			if(mFirstMultiTouch0 == Vector3.zero && mFirstMultiTouch1 == Vector3.zero)
			{
				this.mFirstMultiTouch0 = pos0;
				
				this.mFirstMultiTouch1 = pos1;
				
				// Stores zoom per unit of finger distance: a rate of 100 at a distance of 200
				// gives 0.5, so spreading the fingers to 300 asks for 150, which is then clamped
				// to the limit.
				this.mOneDistanceValue = this.mZoomRate / (pos0 - pos1).magnitude;
				
			}
			else if(phase0 == TouchPhase.Moved || phase1 == TouchPhase.Moved)
			{
				this.mZoomRate = (pos0 - pos1).magnitude * this.mOneDistanceValue;
				
				if(this.mZoomRate < this.m_kZoomOutLimit) this.mZoomRate = this.m_kZoomOutLimit;
				else if(this.mZoomRate > this.m_kZoomInLimit) this.mZoomRate = this.m_kZoomInLimit;
				
				this.CalculateScale();
			}
		}
		else
		{			
			this.mFirstMultiTouch0 = Vector3.zero;
			
			this.mFirstMultiTouch1 = Vector3.zero;
			
			this.mOneDistanceValue = 0.0f;
		}
	}
	
	void CalculateScale()
	{
		// Normalises the rate between the limits: with limits 10 and 100, a rate of 10 gives 0, 55
		// gives 0.5 and 100 gives 1.
		this.mScale = (this.mZoomRate - this.m_kZoomOutLimit) / (this.m_kZoomInLimit - this.m_kZoomOutLimit);
	}
	
	public float GetScale()
	{
		return this.mScale;
	}
	
	public void Reset()
	{
		// Sets the rate to the out-limit, so the scale becomes 0.
		this.mZoomRate = this.m_kZoomOutLimit;
		this.CalculateScale();
	}
}
