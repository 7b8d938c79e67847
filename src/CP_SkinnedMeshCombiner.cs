/*
 * Start merges this object's skinned meshes (its own and its children's) into one combined child
 * per shared material, and adds a planar shadow with the configured colour and height to each
 * combined child. Only the first combined child also gets a FakeShadow. The object is moved to the
 * world origin for the combine and moved back afterwards.
 */
using UnityEngine;

//子节点的skinnedMeshCombiner
public class CP_SkinnedMeshCombiner : MonoBehaviour
{
	public QualityLevel m_planarShadowLevel = QualityLevel.Medium;  //平面阴影的质量

	public Color m_planarShadowColor = Color.gray;	//影子颜色

	public float m_planarShadowHeight = 0.1f;	//影子高度偏移
    
	// Use this for initialization
	void Start () 
	{
		SkinnedMeshRenderer[] renderers = this.GetComponentsInChildren<SkinnedMeshRenderer>(); //包含自己
		Material[] mats = UnityTools.FindAllSharedMaterials(renderers);

        Vector3 orgPos = transform.position;
		// The combined mesh is built from world positions, so combining at the origin lets a zero
		// localPosition under this object line it up once orgPos is restored.
		transform.position = Vector3.zero;  //Combine的mesh用到的世界坐标

		for (int i = 0; i < mats.Length; ++i)
        {
			GameObject combine = SkinnedMeshCombiner.Combine(renderers, new Bounds(new Vector3(0,1,0), Vector3.one * 2.0f), mats[i]);
            combine.transform.parent = gameObject.transform ;
			combine.transform.localPosition = Vector3.zero;
			PlanarShadow planarShadow = PlanarShadows.EnableShadowOnGameObject (combine, true, this.m_planarShadowLevel);//增加平面阴影
			if (planarShadow != null) {
				planarShadow.ShadowColor = this.m_planarShadowColor;
				planarShadow.SHADOW_ATTITUDE_OFFSET = this.m_planarShadowHeight;
			}
			if (i == 0) {   //只算第一个材质的gameObject
				FakeShadow fakeShadow = combine.AddComponent<FakeShadow>();
				// Uses the planar shadow level's integer value minus one, so its quality is one
				// enum step below the planar setting.
				fakeShadow.qualityLevel = (QualityLevel)((int)this.m_planarShadowLevel - 1);
            }
        }
		transform.position = orgPos;
    }
}
