/*
 * Gives every renderer under this object, inactive ones included, its own copies of its shared
 * materials, and sets each copy's render queue. The queue is mBaseRenderQueue from the base class
 * plus mRendererQueue. ResetData rebuilds the copies and reapplies the queue, and OnDestroy
 * destroys the copies this component still holds.
 */
using UnityEngine;
using System.Collections.Generic;

public class SetRenderQueue : RenderQueueSetter 
{
    /// <summary>
    /// Offset added to the base queue; with base 3000 and offset 5, every copy gets queue 3005.
    /// </summary>
    public int mRendererQueue = 0;
    /// <summary>
    /// The material copies this component created and owns.
    /// </summary>
    List<Material> mMtls = new List<Material>();
	// Use this for initialization
	void Start () 
	{
        _CollectMaterials();
	    SetRenderQueueImpl();
	}

    void OnDestroy()
    {
        // Only the copies are destroyed; the shared materials they came from are left alone.
        mMtls.ForEach(Destroy);
        mMtls.Clear();
    }

    void _CollectMaterials()
    {
        // The earlier copies are the shared materials copied below; they go once replaced.
        List<Material> oldMtls = new List<Material>(mMtls);
        mMtls.Clear();
        Renderer[] renderers = GetComponentsInChildren<Renderer>(true); //include inactive objects
        if ( renderers != null && renderers.Length > 0 )
        {
            for ( int i=0, icnt=renderers.Length; i<icnt; ++i )
            {
                Renderer render = renderers[i];
                if (render != null && render.sharedMaterials != null && render.sharedMaterials.Length > 0)
                {
                    Material [] mats = render.sharedMaterials;
                    List<Material> mtlList = new List<Material>();
                    for ( int j=0, jcnt=mats.Length; j<jcnt; ++j )
                    {
                        if ( mats[j] != null )
                            mtlList.Add( new Material(mats[j]) );
                    }
                    render.materials = mtlList.ToArray(); //make sure the edit won't pollute the shared material
                    // The array is read back from the renderer, so the list holds what the
                    // renderer actually uses.
                    mMtls.AddRange( render.materials );
                }
            }
        }
        // Old copies are destroyed only after each renderer has been given new ones, so no
        // renderer points at a destroyed material in between.
        oldMtls.ForEach(Destroy);
    }

    public override void ResetData()
    {
        _CollectMaterials();
        SetRenderQueueImpl();
    }

    public override void SetRenderQueueImpl()
    {
        for ( int i=0, icnt=mMtls.Count; i<icnt; ++i )
        {
            // Every owned copy gets the same queue value.
            mMtls[i].renderQueue = mBaseRenderQueue + mRendererQueue;
        }
    }
}
