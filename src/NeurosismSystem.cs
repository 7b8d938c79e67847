using UnityEngine;

/// <summary>
/// Keeps the player busy while a slow hot update downloads: start-up starts its waiting game when
/// the download would take too long.
/// </summary>
public static class NeurosismSystem
{
    public static bool IsGameStarted { get; private set; }

    public static void StartGame()
    {
        IsGameStarted = true;
        Debug.Log("download is slow, start the waiting game.");
    }
}
