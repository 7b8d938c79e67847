using UnityEngine;

// Base of the scripts that put an object's materials in a render queue above a base queue.
public abstract class RenderQueueSetter : MonoBehaviour
{
    public int mBaseRenderQueue = 3000;

    public abstract void ResetData();

    public abstract void SetRenderQueueImpl();
}
