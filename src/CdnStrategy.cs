/// <summary>
/// The CDN roots the entrance lists and the one in use. A new list keeps the position, so a CDN
/// switched to on retry stays chosen when the server list is fetched again.
/// </summary>
public static class CdnStrategy
{
    static string[] m_cdns = new string[0];
    static int m_index = 0;

    public static void SetCdn(string[] cdns)
    {
        m_cdns = cdns;
    }

    public static string GetCdn()
    {
        return m_cdns.Length == 0 ? string.Empty : m_cdns[m_index % m_cdns.Length];
    }

    /// <summary>
    /// Moves to the next CDN, round the list, and returns it.
    /// </summary>
    public static string SwitchCdn()
    {
        m_index++;
        return GetCdn();
    }
}
