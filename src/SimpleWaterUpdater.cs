/*
 * Animates water by writing wave offsets and scales into the renderer's shared material each
 * frame, computed from that material's WaveSpeed and _WaveScale. Because the shared material is
 * written, every renderer using it moves together. It returns early when there is no renderer or
 * material.
 */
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
        // The z and w lanes run at 0.4 and 0.45 of the base scale, so the four wave layers drift
        // at different rates.
        Vector4 waveScale4 = new Vector4(waveScale, waveScale, waveScale * 0.4f, waveScale * 0.45f);
        // Time is slowed by a factor of 20; 26 seconds after load gives t = 1.3.
        double t = Time.timeSinceLevelLoad / 20.0;
        // IEEERemainder by 1 wraps each offset into the range -0.5 to 0.5. With speed 10, scale
        // 0.1 and t 1.3 the product is 1.3, which wraps to about 0.3.
        Vector4 waveOffset = new Vector4((float)System.Math.IEEERemainder(waveSpeed.x * waveScale4.x * t, 1.0),
                                         (float)System.Math.IEEERemainder(waveSpeed.y * waveScale4.y * t, 1.0),
                                         (float)System.Math.IEEERemainder(waveSpeed.z * waveScale4.z * t, 1.0),
                                         (float)System.Math.IEEERemainder(waveSpeed.w * waveScale4.w * t, 1.0)
                                         );
        sharedMaterial.SetVector("_WaveOffset", waveOffset);
        sharedMaterial.SetVector("_WaveScale4", waveScale4);
	}
}
