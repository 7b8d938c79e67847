/*
 * Plain networking data holders: buffer and UDP size constants, a byte buffer with its fill
 * length, and a typed message.
 */
using System;
using sanguoSerializer;
using ProtobufIOSModel;
using System.Net.Sockets;

namespace Net
{	
	class Definition
	{
		public const int BUFFER_SIZE = 1024 * 512;
		
		public const int UDP_SIZE = 512;
		
	}
	
	class Buffer
	{
		public byte[] bt;
		
		public int len;
		
		public Buffer()
		{
			bt = new byte[Definition.BUFFER_SIZE];
			
			len = 0;
		}
	}
	
	class Message
	{	
	    public int msgType;
		
		public byte[] msg;
	}
}
