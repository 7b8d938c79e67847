using UnityEngine;

[ExecuteInEditMode()]
public class LookAtCameraBillboard : MonoBehaviour 
{
	Transform mMainCamera;
	Transform mThisTransform;
	
	// Use this for initialization
	void Start () 
	{
		mMainCamera = Camera.main.transform;
		mThisTransform = transform;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (mMainCamera == null)
		{
			mMainCamera = Camera.main.transform;
		}
		
		// The object points its forward at the camera, with world forward as up; this also runs in
		// edit mode.
		mThisTransform.LookAt(mMainCamera, Vector3.forward);
	}
}
