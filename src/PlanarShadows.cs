using UnityEngine;

// The renderer draws the shadows: these components keep their settings only.
public class PlanarShadow : MonoBehaviour
{
    public Color ShadowColor = Color.gray;
    public float SHADOW_ATTITUDE_OFFSET;
    public QualityLevel qualityLevel;
}

public class FakeShadow : MonoBehaviour
{
    public QualityLevel qualityLevel;
}

public static class PlanarShadows
{
    // Switches the planar shadow of go on or off at the quality; null when it has none to switch off.
    public static PlanarShadow EnableShadowOnGameObject(GameObject go, bool enable, QualityLevel level)
    {
        PlanarShadow shadow = go.GetComponent<PlanarShadow>();
        if (shadow == null)
        {
            if (!enable)
            {
                return null;
            }
            shadow = go.AddComponent<PlanarShadow>();
        }
        shadow.enabled = enable;
        shadow.qualityLevel = level;
        return shadow;
    }
}
