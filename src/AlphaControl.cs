/*
 * Fades this object's renderer by its squared distance to the main camera, rescaling the
 * material's _TintColor alpha each frame. Start caches the material and the original tint, and
 * derives squared-distance thresholds from the bounds. Update picks either those automatic
 * thresholds or the public m_minDist/m_maxDist pair and hides the renderer when the factor is
 * small.
 */
using UnityEngine;

public class AlphaControl : MonoBehaviour
{
	Transform 	m_trans;
	Color m_tintColor;
	Color m_newColor;
	Material m_mtl;
	
	/// <summary>
	/// z holds the largest bounds edge; x and y hold squared fade thresholds built from it. For a
	/// 2-unit edge, z = 2, x = 6 and y = 2.
	/// </summary>
	Vector3     m_sqrSize;
	public float  m_alphaFactor = 1;
	public bool   m_auto = true;	//自动
	public float  m_minDist = 10.0f;
	public float  m_maxDist = 100.0f;


	// Use this for initialization
	void Start()
	{
		//Cache.
		m_trans = transform;
		m_tintColor = new Color();
		m_newColor = new Color();
		
				
		m_mtl = GetComponent<Renderer>().material;
		
		Vector3 size = GetComponent<Renderer>().bounds.size;
		m_sqrSize.z = System.Math.Max(size.x, System.Math.Max(size.y, size.z));
		m_sqrSize.x = m_sqrSize.z*m_sqrSize.z*1.5f;
		m_sqrSize.y = m_sqrSize.z*m_sqrSize.z*0.5f;
		
		m_tintColor = m_mtl.GetColor("_TintColor");
		
	}
	
	// Update is called once per frame
	void Update()
	{
		float sqrDist = (m_trans.position - Camera.main.transform.position).sqrMagnitude;
		if (m_auto)
		{
			// The factor is 0 at y and 1 at x, so with the 2-unit example it goes from invisible
			// at distance about 1.41 to full alpha at about 2.45.
			m_alphaFactor = Mathf.InverseLerp(m_sqrSize.y, m_sqrSize.x, sqrDist);
		}
		else
		{
			// The distances are squared so they compare directly with sqrDist without a square
			// root.
			m_alphaFactor = Mathf.InverseLerp(m_minDist*m_minDist, m_maxDist*m_maxDist, sqrDist);
		}
		
		if (m_alphaFactor < 0.1f)
		{
			GetComponent<Renderer>().enabled = false;
			return;
		}
		
		GetComponent<Renderer>().enabled = true;
		// The tint is copied from the cached original each frame, so the alpha is never multiplied
		// twice.
		m_newColor = m_tintColor;
		m_newColor.a = m_newColor.a*m_alphaFactor;
		m_mtl.SetColor("_TintColor", m_newColor);
	}
}
