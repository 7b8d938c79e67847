using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helpers over Unity objects that several systems share.
/// </summary>
public static class UnityTools
{
    // Where a world point shows on the UI: the point of the UI camera's plane (z 0) over which the
    // main camera shows it.
    public static Vector3 GetUIPosition(Vector3 worldPos)
    {
        Vector3 pos = UICamera.mainCamera.ViewportToWorldPoint(Camera.main.WorldToViewportPoint(worldPos));
        pos.z = 0f;
        return pos;
    }
}
