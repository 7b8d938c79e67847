/// <summary>
/// Values of the client's settings file (Settings.txt) by section and key.
/// </summary>
public class UT_IniConfigSystem : Singleton<UT_IniConfigSystem>
{
    public int GetIntValue(string section, string key, int defaultValue)
    {
        int result;
        return int.TryParse(Singleton<GameCfgManager>.Instance().GetSetting(section, key), out result) ? result : defaultValue;
    }
}
