/*
 * Converts a field of view between two aspect conventions by scaling the tangent of the half angle
 * by the height-to-width ratio or its inverse.
 */
using UnityEngine;

//魔兽世界设置的摄像机垂直视野角度 换算到 unity的视野角度
public class FOVConverter : MonoBehaviour
{

	public float fov;
	public float screenWidth;
	public float screenHeight;
	public float resultFov;
	//魔兽世界的垂直fov
	public void MaxToUnityFov()
	{
		// For fov 90 at 1920 by 1080, tan(45°) = 1 becomes 0.5625, giving about 58.7 degrees.
		float result = Mathf.Tan(fov*0.5f*Mathf.Deg2Rad)*screenHeight/screenWidth;
		resultFov = Mathf.Atan(result)*2*Mathf.Rad2Deg;
	}
	//unity的fov
	public void UnityToMaxFov ()
	{
		float result = Mathf.Tan(fov*0.5f*Mathf.Deg2Rad)*screenWidth/screenHeight;
		resultFov = Mathf.Atan(result)*2*Mathf.Rad2Deg;
	}
}
