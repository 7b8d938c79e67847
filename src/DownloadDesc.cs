/// <summary>
/// Progress of the hot update that start-up copies from the updater for the login view.
/// </summary>
public struct DownloadDesc
{
    public int TotalDownloadableCount;
    public long TotalDownloadableSize;
    public int DownloadedCount;
    public long CurrentDownloadSize;
}
