using UnityEngine;

/// <summary>
/// The player's settings kept on the device (PlayerPrefs), each under its ConfigType name.
/// </summary>
public class ConfigSystem : Singleton<ConfigSystem>
{
    public enum ConfigType
    {
        Account_GameServerID,
        Account_MacID,
        Account_PID,
    }

    public int GetInt(ConfigType type, int defaultValue = 0)
    {
        return PlayerPrefs.GetInt(type.ToString(), defaultValue);
    }

    public void SetInt(ConfigType type, int value)
    {
        PlayerPrefs.SetInt(type.ToString(), value);
    }

    public string GetString(ConfigType type)
    {
        return PlayerPrefs.GetString(type.ToString());
    }

    public void SetString(ConfigType type, string value)
    {
        PlayerPrefs.SetString(type.ToString(), value);
    }
}
