using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helpers over Unity objects that several systems share.
/// </summary>
public static class UnityTools
{
    // The distinct shared materials of the renderers, in the order first met.
    public static Material[] FindAllSharedMaterials(Renderer[] renderers)
    {
        List<Material> mats = new List<Material>();
        foreach (Renderer r in renderers)
        {
            foreach (Material m in r.sharedMaterials)
            {
                if (m != null && !mats.Contains(m))
                {
                    mats.Add(m);
                }
            }
        }
        return mats.ToArray();
    }

    public static void SetLayerRecursively(GameObject go, int iLayer)
    {
        go.layer = iLayer;
        for (int i = 0; i < go.transform.childCount; i++)
        {
            SetLayerRecursively(go.transform.GetChild(i).gameObject, iLayer);
        }
    }
}
