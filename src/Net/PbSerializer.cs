using System;
using System.IO;
using ProtoBuf.Meta;
using ProtobufIOSModel;

namespace ProtobufIOSModel
{
    // The type model the messages go through (an iOS build ships it precompiled).
    static class PbModel
    {
        public static readonly RuntimeTypeModel Model = RuntimeTypeModel.Create();
    }
}

namespace sanguoSerializer
{
    /// <summary>
    /// Packs a message as one frame, [int32 length of the rest][int32 type][protobuf body], and
    /// takes whole frames off the front of a receive buffer.
    /// </summary>
    static class PbSerializer
    {
        public static byte[] Pack(int msgType, object msg)
        {
            MemoryStream body = new MemoryStream();
            PbModel.Model.Serialize(body, msg);
            byte[] frame = new byte[8 + body.Length];
            BitConverter.GetBytes(4 + (int)body.Length).CopyTo(frame, 0);
            BitConverter.GetBytes(msgType).CopyTo(frame, 4);
            body.ToArray().CopyTo(frame, 8);
            return frame;
        }

        public static bool Unpack(Net.Buffer buf, out Net.Message msg)
        {
            msg = null;
            if (buf.len < 8 || buf.len < 4 + BitConverter.ToInt32(buf.bt, 0))
            {
                return false;
            }
            int size = 4 + BitConverter.ToInt32(buf.bt, 0);
            msg = new Net.Message();
            msg.msgType = BitConverter.ToInt32(buf.bt, 4);
            msg.msg = buf.bt.AsSpan(8, size - 8).ToArray();
            Array.Copy(buf.bt, size, buf.bt, 0, buf.len - size);
            buf.len -= size;
            return true;
        }

        public static T Deserialize<T>(byte[] body)
        {
            return PbModel.Model.Deserialize<T>(new MemoryStream(body));
        }
    }
}
