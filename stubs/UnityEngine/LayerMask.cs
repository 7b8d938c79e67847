// Stand-in for Unity's LayerMask: the project's layer names (Unity's built-in ones, then the
// client's from 8 on).
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] s_layers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "RemotePlayer", "Invisible", "CityTerrainPick" };

        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(s_layers, layerName);
        }
    }
}
