global using SdkExtensionMethod = DebugType.LogSdkExtension.SdkExtensionMethod;
using DebugType;

namespace DebugType
{
    public static class LogSdkExtension
    {
        // The channel the client was published on.
        public enum SdkSource
        {
            FL_Official = 1,
            FL_Yingyongbao = 2,
            FL_WeChat = 3,
        }

        // Channel-specific calls that go through CallSdkMethod.
        public enum SdkExtensionMethod
        {
            LoginAlternative,
            GetSubChannelId,
        }
    }
}

/// <summary>
/// The client's side of the channel SDK: it hands each call on to the SDK and keeps what the SDK
/// reports (channel, account, session) in Data.
/// </summary>
public class SdkInterface : Singleton<SdkInterface>
{
    public class SdkData
    {
        public LogSdkExtension.SdkSource ChannelType;
        public bool IsSdkInited;
        public string SdkUId = string.Empty;
        public string SdkSessionId = string.Empty;
        public string SdkUname = string.Empty;
        public string SdkIpv4 = string.Empty;
    }

    public SdkData Data = new SdkData();

    bool m_hasLogout;

    // The SDK's settings are the [sdk] section of the client's settings file.
    public void InitSdk()
    {
        ChannelSdk.Init(GameCfgManager.LoadIni(ResourceMgr.LoadText("Settings"))["sdk"]);
        Data.ChannelType = (LogSdkExtension.SdkSource)ChannelSdk.GetInt("channel");
        Data.IsSdkInited = true;
    }

    public bool IsLogined()
    {
        return ChannelSdk.IsLoggedIn;
    }

    public void ShowLoginView()
    {
        ChannelSdk.ShowLoginView();
        onLogin();
    }

    public void Logout()
    {
        ChannelSdk.Logout();
        Data.SdkUId = Data.SdkSessionId = Data.SdkUname = string.Empty;
        m_hasLogout = true;
    }

    // Whether the player signed out of the SDK since the last sign-in.
    public bool HasLogout()
    {
        return m_hasLogout;
    }

    // Channels without their own upgrade dialog let the client show its default one.
    public bool ShouldUseDefaultUpgradingDialog()
    {
        return ChannelSdk.GetInt("default_upgrade_dialog") == 1;
    }

    public void CallSdkMethod(SdkExtensionMethod method, params object[] args)
    {
        if (method == SdkExtensionMethod.LoginAlternative)
        {
            ShowLoginView();
        }
    }

    public int CallSdkMethodReturnInt(SdkExtensionMethod method, object[] args)
    {
        return method == SdkExtensionMethod.GetSubChannelId ? ChannelSdk.GetInt("sub_channel") : 0;
    }

    void onLogin()
    {
        Data.SdkUId = ChannelSdk.UserId;
        Data.SdkSessionId = ChannelSdk.Session;
        Data.SdkUname = ChannelSdk.UserName;
        Data.SdkIpv4 = ChannelSdk.Ipv4;
        m_hasLogout = false;
    }
}
