using System;
using UnityEngine;

public static class RenderUtility
{
    public enum MATERIALTYPE
    {
        MT_UNLIT_TRANSPARENT_COLORED,
    }

    /// <summary>
    /// Puts the texture at path on the widget. Nothing is drawn here, so the material type and
    /// makePixelPerfect change nothing.
    /// </summary>
    public static void LoadUITexture(UITexture uiTexture, string path, MATERIALTYPE type, Action<UITexture> onLoaded, bool makePixelPerfect)
    {
        uiTexture.mainTexture = Resources.Load<Texture>(path);
    }
}
