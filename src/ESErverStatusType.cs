/// <summary>
/// A server's or the gateway's state in the entrance's server list.
/// </summary>
public enum ESErverStatusType
{
    MAINTAIN = 2,
}
