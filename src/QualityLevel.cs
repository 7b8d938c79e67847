/// <summary>
/// Three quality tiers, Low to High, that the shadow components record.
/// </summary>
public enum QualityLevel
{
    Low,
    Medium,
    High
}
