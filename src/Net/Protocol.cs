using ProtoBuf;

// The game server's protocol messages (protobuf-net), shared by the client and the servers' stand-in.
namespace pp2
{
    public enum ProtocolType
    {
        N_ENTER_GAME = 1001,
        N_NOTIFY_UPDATE_UAB = 1002,
        CS_LOGOUT = 1003,
    }

    [ProtoContract]
    class CSLogout
    {
        [ProtoMember(1)] public int prototype;
        // Keeps the body from being too short to send.
        [ProtoMember(2)] public int sizetooshort;
    }
}

namespace code
{
    [ProtoContract]
    class NEnterGame
    {
        [ProtoMember(1)] public int uid;
        [ProtoMember(2)] public int playerid;
        [ProtoMember(3)] public int bDebug;
        [ProtoMember(4)] public int serverid;
        [ProtoMember(5)] public int logic_serverid;
        [ProtoMember(6)] public string accountID;
        // md5 of uid, player id and the login key.
        [ProtoMember(7)] public string jsonParam;
        [ProtoMember(8)] public string playerInfo;
        [ProtoMember(9)] public int uabVersion;
    }

    // The game server's answer to N_ENTER_GAME: the resource version it runs.
    [ProtoContract]
    class NNotifyUpdateUab
    {
        [ProtoMember(1)] public int uabVersion;
    }
}
