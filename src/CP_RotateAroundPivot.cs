using UnityEngine;

//围绕固定节点旋转
public class CP_RotateAroundPivot : MonoBehaviour
{
	public Vector3 m_pivot;
	private Transform m_cachedTransform;

	// Use this for initialization
	void Start ()
	{
		this.m_cachedTransform = this.transform;
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Rotates m_rotSpeed degrees per frame around the world Y axis through m_pivot, so the
		// spin rate follows frame rate, not time.
		this.m_cachedTransform.RotateAround (this.m_pivot, new Vector3 (0.0f, 1.0f, 0.0f), m_rotSpeed);
	}

	public float m_rotSpeed = 0.05f;

}
