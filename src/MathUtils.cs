public static class MathUtils
{
    public enum EaseType
    {
        Linear,
        EaseIn,
        EaseOut,
        EaseInOut
    }

    // The value from 'from' to 'to' at ratio 0..1, shaped by the quadratic curve of the type.
    public static float ease(float from, float to, float ratio, EaseType type)
    {
        switch (type)
        {
            case EaseType.EaseIn:
                ratio = ratio * ratio;
                break;
            case EaseType.EaseOut:
                ratio = ratio * (2f - ratio);
                break;
            case EaseType.EaseInOut:
                ratio = ratio < 0.5f ? 2f * ratio * ratio : -1f + (4f - 2f * ratio) * ratio;
                break;
        }
        return from + (to - from) * ratio;
    }
}
