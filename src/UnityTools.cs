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

    // Where a world point shows on the UI: the point of the UI camera's plane (z 0) over which the
    // main camera shows it.
    public static Vector3 GetUIPosition(Vector3 worldPos)
    {
        Vector3 pos = UICamera.mainCamera.ViewportToWorldPoint(Camera.main.WorldToViewportPoint(worldPos));
        pos.z = 0f;
        return pos;
    }
}
