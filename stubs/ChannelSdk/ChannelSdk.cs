// Stand-in for the channel's sign-in SDK: it keeps the settings the game hands it at init, signs in
// with the account they name when its login view is asked for (the session is the md5 of account
// and app key, which the channel's login server checks), and signs out.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

public static class ChannelSdk
{
    static Dictionary<string, string> s_settings = new Dictionary<string, string>();

    public static bool IsLoggedIn { get; private set; }

    public static string UserId { get; private set; }

    public static string UserName { get; private set; }

    public static string Session { get; private set; }

    public static void Init(Dictionary<string, string> settings)
    {
        s_settings = settings;
    }

    // An int setting such as "channel", "sub_channel" or "default_upgrade_dialog"; 0 when absent.
    public static int GetInt(string key)
    {
        string value;
        int result;
        return s_settings.TryGetValue(key, out value) && int.TryParse(value, out result) ? result : 0;
    }

    public static void ShowLoginView()
    {
        UserId = s_settings["account"];
        UserName = s_settings["name"];
        Session = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(UserId + s_settings["app_key"])));
        IsLoggedIn = true;
    }

    public static void Logout()
    {
        IsLoggedIn = false;
        UserId = UserName = Session = string.Empty;
    }

    // This device's IPv4 address as the SDK reports it.
    public static string Ipv4
    {
        get
        {
            IPAddress ip = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            return (ip ?? IPAddress.Loopback).ToString();
        }
    }
}
