using UnityEngine;

public class SimpleWaterUpdater : MonoBehaviour 
{
    // Use this for initialization
	
	void Start () 
	{
	}
	
    // Update is called once per frame
	void Update () 
	{                
		if ( !GetComponent<Renderer>() )
			return;
		Material sharedMaterial = GetComponent<Renderer>().sharedMaterial;
		if ( !sharedMaterial )
			return;
        Vector4 waveSpeed = sharedMaterial.GetVector("WaveSpeed");
        float waveScale = sharedMaterial.GetFloat("_WaveScale");
        // z and w use 0.4 and 0.45 of the scale, so those components move at other rates.
        Vector4 _waveScale = new Vector4(waveScale, waveScale, waveScale * 0.4f, waveScale * 0.45f);
        double t = Time.timeSinceLevelLoad / 20.0;
        // t runs at one twentieth of level time; IEEERemainder keeps each offset within [-0.5,
        // 0.5], so the values stay small as time grows.
        Vector4 _waveOffset = new Vector4((float)System.Math.IEEERemainder(waveSpeed.x * _waveScale.x * t, 1.0),
                                          (float)System.Math.IEEERemainder(waveSpeed.y * _waveScale.y * t, 1.0),
                                          (float)System.Math.IEEERemainder(waveSpeed.z * _waveScale.z * t, 1.0),
                                          (float)System.Math.IEEERemainder(waveSpeed.w * _waveScale.w * t, 1.0)
                                          );
        sharedMaterial.SetVector("_WaveOffset", _waveOffset);
        sharedMaterial.SetVector("_WaveScale4", _waveScale);
	}
}
