/*
 * ConnectServer starts a coroutine that waits for the TCP connect without blocking a frame, calls
 * onConnect, then polls the socket once a frame and feeds received bytes to PbSerializer.Unpack.
 * Each coroutine holds its own client and stops once m_client refers to another one, so a new
 * ConnectServer or a Disconnect ends the old read loop. SendPb writes packed bytes to the stream
 * on the calling thread.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using code;
using sanguoSerializer;
using ProtocolType = pp2.ProtocolType;

/// <summary>
/// The TCP connection to the game server. Connecting and reading run as a coroutine on Game, so
/// received messages are handed on in the main loop.
/// </summary>
public class NetworkSystem : Singleton<NetworkSystem>
{
    TcpClient m_client;
    Net.Buffer m_recv = new Net.Buffer();

    public bool Connected
    {
        get { return m_client != null && m_client.Connected; }
    }

    /// <summary>
    /// onConnect runs once the attempt ends, whether or not it succeeded.
    /// </summary>
    public void ConnectServer(string host, int port, Action onConnect)
    {
        Game.Instance().StartCoroutine(connect(host, port, onConnect));
    }

    IEnumerator connect(string host, int port, Action onConnect)
    {
        TcpClient client = new TcpClient();
        m_client = client;
        // The receive buffer is shared by all connections, so bytes left from an earlier one are
        // dropped here.
        m_recv.len = 0;
        Task task = client.ConnectAsync(host, port);
        while (!task.IsCompleted)
        {
            yield return null;
        }
        if (task.IsFaulted)
        {
            Debug.LogError("connect failed: " + task.Exception.InnerException.Message);
        }
        // Called on failure too; the callback can check Connected to tell which.
        onConnect();

        while (m_client == client && client.Connected)
        {
            Socket socket = client.Client;
            if (socket.Poll(0, SelectMode.SelectRead))
            {
                // A readable socket with nothing available means the peer closed, so read stays 0;
                // new bytes are appended after those already in the buffer.
                int read = socket.Available == 0 ? 0 : socket.Receive(m_recv.bt, m_recv.len, m_recv.bt.Length - m_recv.len, SocketFlags.None);
                if (read == 0)
                {
                    Debug.Log("server closed the connection");
                    Disconnect();
                    yield break;
                }
                m_recv.len += read;
                Net.Message msg;
                // One read may hold several messages, so unpacking repeats until it reports no
                // complete one.
                while (PbSerializer.Unpack(m_recv, out msg))
                {
                    onMessage(msg);
                }
            }
            yield return null;
        }
    }

    void onMessage(Net.Message msg)
    {
        // Only the update notice is handled: it is logged and broadcast as MN_NOTIFY_UPDATE_UAB.
        if (msg.msgType == (int)ProtocolType.N_NOTIFY_UPDATE_UAB)
        {
            Debug.Log("N_NOTIFY_UPDATE_UAB, server uabVersion = " + PbSerializer.Deserialize<NNotifyUpdateUab>(msg.msg).uabVersion);
            MessageHelper.Broadcast(MessageName.MN_NOTIFY_UPDATE_UAB);
        }
        else
        {
            Debug.Log("unhandled message " + msg.msgType);
        }
    }

    public void SendPb(ProtocolType type, object msg)
    {
        if (!Connected)
        {
            Debug.LogError("SendPb without a connection: " + type);
            return;
        }
        m_client.GetStream().Write(PbSerializer.Pack((int)type, msg));
    }

    public void Disconnect()
    {
        if (m_client != null)
        {
            m_client.Close();
            // Clearing the field also ends the read loop at its next check.
            m_client = null;
        }
    }
}
