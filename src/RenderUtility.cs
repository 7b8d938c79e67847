using System;
using UnityEngine;

public static class RenderUtility
{
    public enum MATERIALTYPE
    {
        MT_UNLIT_TRANSPARENT_COLORED,
    }

    static readonly string[] m_sShaders = { "Unlit/Transparent Colored" };

    /// <summary>
    /// Puts the texture at path on the widget, drawn with the shader of the material type; onLoaded
    /// runs once it is set. Nothing is drawn here, so makePixelPerfect has no size to fit.
    /// </summary>
    public static void LoadUITexture(UITexture uiTexture, string path, MATERIALTYPE type, Action<UITexture> onLoaded, bool makePixelPerfect)
    {
        uiTexture.mainTexture = Resources.Load<Texture>(path);
        uiTexture.shader = Shader.Find(m_sShaders[(int)type]);
        if (onLoaded != null)
        {
            onLoaded(uiTexture);
        }
    }
}
