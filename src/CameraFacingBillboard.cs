/*
 * Turns this object each frame so it faces the way the main camera faces, staying upright with the
 * camera's up.
 */
using UnityEngine;

public class CameraFacingBillboard : MonoBehaviour
{
	// Update is called once per frame
	void Update ()
        {
		Camera referenceCamera = Camera.main;
		if (referenceCamera == null)
		{
			return ;
		}

		// 全局转局部应用camera.rotation，局部转全局应用transform.rotation
		transform.LookAt(transform.position + referenceCamera.transform.rotation * Vector3.back, referenceCamera.transform.rotation * Vector3.up);
	}
}
