using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helpers over Unity objects that several systems share.
/// </summary>
public static class UnityTools
{
    public static void SetLayerRecursively(GameObject go, int iLayer)
    {
        go.layer = iLayer;
        for (int i = 0; i < go.transform.childCount; i++)
        {
            SetLayerRecursively(go.transform.GetChild(i).gameObject, iLayer);
        }
    }
}
