/*
 * Turns raw TCP and UDP input into ReceiveResult values and declares the contracts the networking
 * engine is built on. ContractFactory picks a reader by ContractFormatStyle and casts the helper
 * to the matching style interface. TextTcpReader pulls bytes from a NetworkStream into a
 * TextStreamBuffer, cuts out the first end-token-terminated string and checks it with the text
 * helper. UdpStreamReader hands each datagram to a UdpSession kept per sending endpoint. Every
 * reader answers through IMessageReader.ReadMessage: null when nothing is ready, otherwise a
 * ReceiveResult holding either a message or a MessageInvalidType; the remaining declarations are
 * the engine, pipe, dispatcher, user and queue interfaces these pieces plug into.
 */
using Readers;
using TextProtocol;
using UdpProtocol;
using TcpReceivers;
using UdpReceivers;

namespace Factories
{
    /// <summary>
    /// Builds the reader for a connection or socket from its contract style, so callers depend only
    /// on IMessageReader and never on a concrete reader type.
    /// </summary>
    internal static class ContractFactory
    {
        /// <summary>
        /// Only ContractFormatStyle.Stream selects the binary reader; Text, and any other value the
        /// enum variable could hold, falls through to TextTcpReader. The helper is downcast to the
        /// style-specific interface, so a helper that does not implement it makes the cast throw
        /// InvalidCastException before any reader exists.
        /// </summary>
        public static IMessageReader CreateTcpReader(ESFramework.Core.ContractFormatStyle style, System.Net.Sockets.NetworkStream stream, ESFramework.Core.IContractHelper helper, ESBasic.Network.AgileIPEndPoint _remote, int _receiveBuffSize, int appServerID)
        {
            if (style == ESFramework.Core.ContractFormatStyle.Stream)
            {
                return new StreamTcpConnection(stream, (ESFramework.Engine.ContractStyle.Stream.IStreamContractHelper)helper, _remote, _receiveBuffSize, appServerID);
            }
            else
                return new TextTcpReader(stream, (ESFramework.Engine.ContractStyle.Text.ITextContractHelper)helper, _remote, _receiveBuffSize, appServerID);
        }

        /// <summary>
        /// Same choice as CreateTcpReader, but no remote endpoint is passed, because a UDP reader
        /// learns the sender from each datagram rather than from a fixed connection.
        /// </summary>
        public static IMessageReader CreateUdpReader(ESFramework.Core.ContractFormatStyle style, ESFramework.Engine.Udp.IUdpClient client, ESFramework.Core.IContractHelper helper, int _receiveBuffSize, int appServerID)
        {
            if (style == ESFramework.Core.ContractFormatStyle.Stream)
            {
                return new UdpStreamReader(client, (ESFramework.Engine.ContractStyle.Stream.IStreamContractHelper)helper, _receiveBuffSize, appServerID);
            }
            else
                return new TextUdpConnection(client, (ESFramework.Engine.ContractStyle.Text.ITextContractHelper)helper, _receiveBuffSize, appServerID);

        }
    }

}
namespace TextProtocol
{
    using ESBasic.Network;
    using ESFramework.Engine.ContractStyle.Text;
    using ReceiveResults;
    using Readers;
    using StreamParsing;
    using System;
    using System.Net.Sockets;

    /// <summary>
    /// Reads one token-delimited text message per call from a TCP stream. Unread bytes stay in its
    /// TextStreamBuffer between calls, so a message split across several reads, or several messages
    /// arriving in one read, are both handled. Every result it returns carries the same remote
    /// address, fixed at construction.
    /// </summary>
    internal class TextTcpReader : IMessageReader
    {
        private TextStreamBuffer messageBuffer;
        private NetworkStream stream;
        private ITextContractHelper contractHelper;
        private ESFramework.Core.UserAddress remote;
        /// <summary>
        /// The constructor always replaces this default; the capacity actually used for reading
        /// comes from the token reader's GetBufferSize.
        /// </summary>
        private int receiveBuffSize=1024;
        public TextTcpReader(NetworkStream stream, ITextContractHelper helper, AgileIPEndPoint _remote, int _receiveBuffSize, int appServerID)
        {
            this.stream = stream;
            this.contractHelper = helper;
            this.receiveBuffSize = _receiveBuffSize;
            // Built once from the endpoint and appServerID and shared by every ReceiveResult this
            // reader creates.
            this.remote = new ESFramework.Core.UserAddress(_remote.IPEndPoint, appServerID);

            // The token reader is given the stream, the size and both tokens; TextStreamBuffer
            // takes its array size, tokens and encoder from it.
            StreamTokenReading.StreamTokenReader tokenReader = new StreamTokenReading.StreamTokenReader(this.stream, this.receiveBuffSize, this.contractHelper.StartToken, this.contractHelper.EndToken, this.contractHelper);

            // The buffer receives no address; its base class is handed the token reader's stream
            // instead.
            this.messageBuffer = new TextStreamBuffer(tokenReader, null);
                 
        }

        /// <summary>
        /// Returns null when no complete message is buffered and the stream reports no data
        /// available, leaving partial bytes buffered for the next call. Example with a 1024-byte
        /// buffer: 1000 bytes sit without an end token, so remaining is 24; a read of 24 bytes
        /// makes offset 1024 and remaining 0, the loop ends with msg still null and the call
        /// reports MessageSizeOverflow.
        /// </summary>
        public ReceiveResult ReadMessage()
        {
            // Tried before any read, since the previous call may have left a whole second message
            // already in the buffer.
            string msg = this.messageBuffer.TryReadMessage();
            while (msg == null && this.messageBuffer.GetRemaining()>0)
            {
                // Checking DataAvailable first keeps the call from waiting on Read when nothing
                // has arrived.
                if (!this.stream.DataAvailable)
                {
                    return null;
                }
                // Writes only into the free tail, starting at the current offset and taking at
                // most the remaining count, so the read can never run past the array.
                int count = this.stream.Read(this.messageBuffer.GetBuffer(), this.messageBuffer.GetOffset(), this.messageBuffer.GetRemaining());              
                // Must follow every Read so the buffer's offset counts exactly the bytes now held.
                this.messageBuffer.Advance(count);
                msg = this.messageBuffer.TryReadMessage();
            }
            // Reaching here with no message means the receive buffer filled without an end token.
            // The message can never fit, so its bytes are dropped and it is reported as oversized.
            if (msg == null)
            {        
                // Only the offset is cleared, so everything buffered, including the start of any
                // following message, is treated as gone.
                this.messageBuffer.Reset();
                return new ReceiveResult(this.remote, ESFramework.Core.MessageInvalidType.MessageSizeOverflow);
            }
            // The header is parsed before the format check, so a message that fails both is
            // reported as InvalidHeader.
            ESFramework.Core.IMessageHeader header = this.contractHelper.ParseMessageHeader(msg);
            if (header == null)
            {               
                return new ReceiveResult(this.remote, ESFramework.Core.MessageInvalidType.InvalidHeader);
            }
            if (!this.contractHelper.IsRightFormatMessage(msg))
            {             
                return new ReceiveResult(this.remote, ESFramework.Core.MessageInvalidType.InvalidToken);
            }
            // The message keeps the full string as cut from the buffer, tokens included, together
            // with the parsed header and the shared remote address.
            ESFramework.Core.IMessage message = new ESFramework.Engine.ContractStyle.Text.TextMessage(header, msg, this.remote);
                      
            return new ReceiveResult(this.remote, message);              
          
        }
    }
}
namespace ReceiveResults
{
    using System;

    /// <summary>
    /// Outcome of one read: either a message with invalidType Valid, or no message and a specific
    /// MessageInvalidType. Every field also has a setter, so later stages can change any part after
    /// construction.
    /// </summary>
    internal class ReceiveResult
    {
        private ESFramework.Core.UserAddress sourceAddress;
        private ESFramework.Core.IMessage message;
        private ESFramework.Core.MessageInvalidType invalidType;
        /// <summary>
        /// Always marks the result Valid; msg is stored as given and not checked for null.
        /// </summary>
        public ReceiveResult(ESFramework.Core.UserAddress address, ESFramework.Core.IMessage msg)
        {
            this.invalidType = ESFramework.Core.MessageInvalidType.Valid;
            this.sourceAddress = address;
            this.message = msg;
        }

        /// <summary>
        /// Leaves the message null. Passing Valid throws, because this constructor is only for
        /// failures; the fields are assigned first, but the object is never handed back when it
        /// throws.
        /// </summary>
        public ReceiveResult(ESFramework.Core.UserAddress address, ESFramework.Core.MessageInvalidType invalidType)
        {
            this.sourceAddress = address;
            this.invalidType = invalidType;

            if (invalidType == ESFramework.Core.MessageInvalidType.Valid)
                throw new Exception(StringLookup.DecodeBase64Unicode("VABoAGUAIABDAHQAbwByACAAagB1AHMAdAAgAHMAdQBwAHAAbwByAHQAIABJAG4AdgBhAGwAaQBkACAATQBlAHMAcwBhAGcAZQAgACEA"));
        }

        public ESFramework.Core.UserAddress GetSourceAddress()
        {
            return this.sourceAddress;
        }

        public void SetSourceAddress(ESFramework.Core.UserAddress address)
        {
            this.sourceAddress = address;
        }

        public ESFramework.Core.IMessage GetMessage()
        {
            return this.message;
        }

        public void SetMessage(ESFramework.Core.IMessage msg)
        {
            this.message = msg;
        }

        public ESFramework.Core.MessageInvalidType GetInvalidType()
        {
            return this.invalidType;
        }

        public void SetInvalidType(ESFramework.Core.MessageInvalidType type)
        {
            this.invalidType = type;
        }

        /// <summary>
        /// Looks only at invalidType and not at whether a message is present, so a result whose
        /// type is later set to Valid counts as valid even with no message.
        /// </summary>
        public bool IsValid()
        {
            return this.invalidType == ESFramework.Core.MessageInvalidType.Valid;
        }
    }
}
namespace UdpProtocol
{
    using System;
    using ESBasic.Network;
    using ESFramework.Engine.ContractStyle.Stream;
    using ESFramework.Engine.Udp;
    using ReceiveResults;
    using Readers;
    using System.Collections.Generic;
    using System.Net;

    /// <summary>
    /// Reads datagrams from an IUdpClient and turns each into a ReceiveResult through a UdpSession
    /// for its sender.
    /// </summary>
    internal class UdpStreamReader : IMessageReader
    {
        private IUdpClient client;
        private IStreamContractHelper contractHelper;
        /// <summary>
        /// Keyed by IPEndPoint, whose equality compares address and port, so two datagrams from the
        /// same sender find the same entry.
        /// </summary>
        private Dictionary<IPEndPoint, UdpSession> sessions = new Dictionary<IPEndPoint, UdpSession>();
        private int receiveBuffSize = 1024;
        /// <summary>
        /// Passed to every UdpSession so results carry the server ID of this reader.
        /// </summary>
        private int appServerID = 0;

        public UdpStreamReader(IUdpClient client, IStreamContractHelper helper, int _receiveBuffSize, int appServerID)
        {
            this.client = client;
            this.contractHelper = helper;
            this.receiveBuffSize = _receiveBuffSize;
            this.appServerID = appServerID;
        }

        /// <summary>
        /// A null datagram from the client yields null without touching the sessions. After
        /// processing, the entry is removed again, so between calls the dictionary holds nothing.
        /// </summary>
        public ReceiveResult ReadMessage()
        {
            // Starts as null and is filled in by Receive through the ref argument with the
            // datagram's sender.
            IPEndPoint endPoint = null;
            byte[] data = this.client.Receive(ref endPoint);
            if (data == null)
            {
                return null;
            }
            // One session is kept per sending endpoint, so partial data from different senders
            // never mixes.
            if (!this.sessions.ContainsKey(endPoint))
            {
                this.sessions.Add(endPoint, new UdpSession(this.contractHelper, endPoint, this.appServerID, this.receiveBuffSize));
            }
            // The session for this sender turns the datagram into a result. A datagram holds one
            // whole message, so the session keeps nothing for the next one and is removed.
            ReceiveResult result = this.sessions[endPoint].ProcessDatagram(data);
            // If ProcessDatagram throws, this line is skipped and the entry stays, so the next
            // datagram from that sender reuses the same session.
            this.sessions.Remove(endPoint);
            return result;
        }
    }

}
namespace Buffers
{
    using ESBasic.Collections;
    using System;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Holds packet payloads keyed by packet number in a SortedArray, whose ordered keys let
    /// RemoveUpTo find the lowest stored number with GetMinKey.
    /// </summary>
    internal class SortedPacketBuffer
    {
        private SortedArray<uint, byte[]> packages = new SortedArray<uint, byte[]>();

        public void Add(uint pkgNum, byte[] msgStream)
        {
            this.packages.Add(pkgNum, msgStream);
        }

        /// <summary>
        /// Only looks up; the payload stays stored. A missing number gives null rather than
        /// throwing.
        /// </summary>
        public byte[] Get(uint pkgNum)
        {
            byte[] buff = null;
            if (this.packages.TryGet(pkgNum, out buff))
            {
                return buff;
            }
            return null;
        }

        /// <summary>
        /// With andPackagesBeforePkg false only pkgNum itself is removed: with keys 3, 5 and 8,
        /// RemoveUpTo(5, false) leaves 3 and 8. Otherwise the range from the smallest stored key up
        /// to pkgNum is removed, both bound flags passed as true. An empty buffer always takes the
        /// single-key path, so GetMinKey is never called on an empty collection.
        /// </summary>
        public void RemoveUpTo(uint pkgNum, bool andPackagesBeforePkg)
        {
            if (!andPackagesBeforePkg || (this.packages.Count == 0))
            {
                this.packages.RemoveByKey(pkgNum);
            }
            else
            {
                uint minKey = this.packages.GetMinKey();
                this.packages.RemoveBetween(minKey, true, pkgNum, true);
            }
        }

        public int GetCount()
        {
            return this.packages.Count;
        }
    }


}
namespace StreamParsing
{
    using ESFramework;
    using ESFramework.Core;
    using System;
    using Sessions;

    /// <summary>
    /// Accumulates bytes from a stream in a fixed-size array and cuts out whole messages ending in
    /// the end token. Valid bytes always start at index 0 and offset counts them, so GetOffset is
    /// where the next read goes and GetRemaining is how much may be read.
    /// </summary>
    internal sealed class TextStreamBuffer : MessageBufferBase
    {
        private StreamTokenReading.StreamTokenReader tokenReader;
        private byte[] buffer;
        private int offset = 0;

        public TextStreamBuffer(StreamTokenReading.StreamTokenReader tokenReader, IUserAddress address) : base(tokenReader.GetStream(), address)
        {           
            this.tokenReader = tokenReader;
            // Sized once from the token reader; TryReadMessage reallocates at this same size, so
            // the capacity never changes.
            this.buffer = new byte[this.tokenReader.GetBufferSize() ];                   
            
        }

        public byte[] GetBuffer()
        {
            return this.buffer;
        }

        /// <summary>
        /// Zero here means the array is full, the same condition IsFull reports.
        /// </summary>
        public int GetRemaining()
        {
            return (this.tokenReader.GetBufferSize() - this.offset);
        }

        public int GetOffset()
        {
            return this.offset;
        }

        /// <summary>
        /// The caller must pass the count of bytes actually written at GetOffset; nothing here
        /// checks it against the array's length.
        /// </summary>
        public void Advance(int newlyReadCount)
        {
            this.offset += newlyReadCount;
        }

        /// <summary>
        /// Decodes every buffered byte, finds the first end token, cuts the message through that
        /// token, re-encodes it to learn its byte length and moves the leftover bytes to the front
        /// of a new array. Example with tokens "&lt;" and "&gt;" in a one-byte-per-character
        /// encoding: "&lt;a&gt;&lt;b" with offset 5 finds "&gt;" at 2, returns "&lt;a&gt;", copies
        /// the 2 bytes "&lt;b" to index 0 and leaves offset 2.
        /// </summary>
        public string TryReadMessage()
        {
            string allMsg = tokenReader.GetEncoder().GetStrFromStream(this.GetBuffer(), 0, this.offset);
                
            // Text shorter than both tokens together cannot hold a framed message, so null is
            // returned without searching.
            if (allMsg.Length < tokenReader.GetTokenStart().Length + tokenReader.GetTokenEnd().Length)
                return null;

            // Only the end token is searched; whatever precedes it, start token or not, becomes
            // part of the message, and TextTcpReader leaves the start check to
            // IsRightFormatMessage.
            int foundPos = allMsg.IndexOf(tokenReader.GetTokenEnd());
            if (foundPos < 0)
                return null;

            string wholeMsg = allMsg.Substring(0, foundPos + tokenReader.GetTokenEnd().Length);

            // The byte length is taken by re-encoding rather than from the character index,
            // because characters and bytes need not match one to one; it relies on
            // GetStrFromStream and GetBytesFromStr being inverses.
            int wholeMsgLen = tokenReader.GetEncoder().GetBytesFromStr(wholeMsg).Length;

            // When the message used all buffered bytes nothing is copied and the offset below
            // becomes 0.
            if (this.offset != wholeMsgLen)
            {
                byte[] oldBuffer = this.GetBuffer();
                // A fresh array replaces the old one, so any reference obtained earlier from
                // GetBuffer goes stale; TextTcpReader calls GetBuffer again for every Read.
                this.buffer = new byte[tokenReader.GetBufferSize()];
                Buffer.BlockCopy(oldBuffer, wholeMsgLen, this.GetBuffer(), 0, this.offset - wholeMsgLen);
            }
            // Leaves the offset as the count of leftover bytes, which now start at index 0.
            this.offset -= wholeMsgLen;
              
            return wholeMsg;            
        }

        public bool IsFull()
        {
            return (tokenReader.GetBufferSize() == this.offset);
        }

        /// <summary>
        /// Only the offset returns to 0; old bytes stay in the array but are overwritten by the
        /// next reads.
        /// </summary>
        public void Reset()
        {
            this.offset = 0;
        }    
       
    }
}



namespace TcpListening
{
    using ESBasic;
    using System;
    using System.Net;
    using System.Net.Sockets;

    /// <summary>
    /// Contract for the component that accepts TCP connections and reports each one through
    /// TcpConnectionEstablished with its NetworkStream and remote EndPoint.
    /// </summary>
    internal interface ITcpListenerEngine
    {
        void Start();
        void Stop();

        bool IsListening
        { get; }

        /// <summary>
        /// Gives the accepted stream and the peer's EndPoint, the inputs CreateTcpReader needs
        /// apart from the style and helper.
        /// </summary>
        event CbGeneric<NetworkStream, EndPoint> TcpConnectionEstablished;

        /// <summary>
        /// Write-only through this interface, so the value cannot be read back here.
        /// </summary>
        int IdleSpanInMSec
        {
            set;
        }

        int MaxConnectionCount
        {
            get;
            set;
        }

        bool AsynConnectionEvent
        {
            get;
            set;
        }

        int SocketSendBuffSize
        {
            get;
            set;
        }

        int SocketReceiveBuffSize
        {
            get;
            set;
        }

        /// <summary>
        /// Takes an IConnectionCounter, whose single method GetConnectionCount supplies the current
        /// count; write-only like IdleSpanInMSec.
        /// </summary>
        IConnectionCounter ConnectionCountGetter
        {
            set;
        }
     
    }
}


namespace ESFramework
{
    /// <summary>
    /// 授权版本类型
    /// </summary>
    public enum VersionType
    {
        /// <summary>
        /// Explicit numbers fix each member's value, so a stored 3 always converts back to
        /// Professional whatever the declaration order.
        /// </summary>
        Free = 0,//试用版
        Developer = 1,//开发版
        Personal = 2,   //个人版
        Professional = 3,   //专业版
        Enterprise = 4  //企业版
    }


}


namespace ESFramework.Core
{
    using System;

    /// <summary>
    /// 契约数据格式类型
    /// </summary>
    public enum ContractFormatStyle
    {
        /// <summary>
        /// 流格式
        /// </summary>
        Stream = 0,
        /// <summary>
        /// 文本格式
        /// </summary>
        Text = 1
    }

    /// <summary>
    /// 契约解析器辅助类接口
    /// </summary>
    public interface IContractHelper : IStringEncoder
    {
        /// <summary>
        /// 解析消息体
        /// </summary>
        TBody ParseBody<TBody>(IMessage msg) where TBody : class, new();
        /// <summary>
        /// 创建消息对象
        /// </summary>
        IMessage CreateMessage<TBody>(IMessageHeader header, TBody body) where TBody : class;
    }

    /// <summary>
    /// 平台通信消息
    /// </summary>
    public interface IMessage
    {
        /// <summary>
        /// 消息的来源地址
        /// </summary>
        IUserAddress SourceAddress
        {
            // Lets a handler tell which client a message came from; IUserAddress also carries the
            // server ID.
            get;
        }
        /// <summary>
        /// 消息头
        /// </summary>
        IMessageHeader Header
        {
            get;
        }
        /// <summary>
        /// 消息的二进制总长度
        /// </summary>
        int GetMessageLength();

        /// <summary>
        /// 转换为流
        /// </summary>
        byte[] ToStream();

    }

    /// <summary>
    /// 消息分发器（负责将消息分发给对应的消息处理器并返回响应消息）
    /// </summary>
    public interface IMessageDispatcher
    {
        /// <summary>
        /// The dispatcher's collaborators are all set-only, so they are wired by assignment and
        /// cannot be read back through this interface.
        /// </summary>
        ESBasic.Loggers.IAgileLogger EsfLogger
        {
            set;
        }
        IMessagePipe MessagePipe
        {
            set;
        }        
        /// <summary>
        /// 契约处理器
        /// </summary>
        INakeDispatcher NakeDispatcher
        {
            set;
        }
        /// <summary>
        /// Takes the incoming message and returns an IMessage, which the summary names as the
        /// response.
        /// </summary>
        IMessage DispatchMessage(IMessage message);
    }

    /// <summary>
    /// 消息头接口
    /// </summary>
    public interface IMessageHeader : ICloneable
    {
        /// <summary>
        /// 消息的发送者
        /// </summary>
        string UserID
        {
            get;
            set;
        }

        /// <summary>
        /// 消息的目的接收者。
        /// </summary>
        string DestUserID
        {
            get;
            set;
        }

        /// <summary>
        /// 消息类型
        /// </summary>
        int MessageType
        {
            get;
            set;
        }

        /// <summary>
        /// 消息ID，用于发送端标识消息。
        /// </summary>
        int MessageID
        {
            get;
            set;
        }

        /// <summary>
        /// A header exposes its own IStringEncoder, the same two-method interface IContractHelper
        /// extends, for turning strings into bytes and back.
        /// </summary>
        IStringEncoder StringEncoder
        {
            get;
        }
    }

    /// <summary>
    /// 消息通道，对输入输出的消息进行编码处理，以及拦截功能
    /// </summary>
    public interface IMessagePipe
    {
        /// <summary>
        /// 消息转换器（如压缩解压缩，加密解密）
        /// </summary>
        IMessageTransformer MessageTransformer
        {
            set;
        }
        /// <summary>
        /// 消息监督的接收处理函数
        /// </summary>
        IMessageSpy GatewayMessageSpy
        {
            set;
        }
        IMessageSpy InnerMessageSpy
        {
            set;
        }

        /// <summary>
        /// PipeOutMessage handles messages on their way out and PipeInMessage those coming in; both
        /// return an IMessage, which may differ from the one passed.
        /// </summary>
        IMessage PipeOutMessage(IMessage msg);
        IMessage PipeInMessage(IMessage msg);

        /// <summary>
        /// Raised with the message concerned; the setters above take the spies and the transformer
        /// the pipe works with.
        /// </summary>
        event ESBasic.CbGeneric<IMessage> MessageForbidden;
    }

    /// <summary>
    /// 消息处理器最基本的接口，提供对某一类消息的处理能力。
    /// </summary>
    public interface IMessageProcesser
    {
        /// <summary>
        /// 是否可以处理该类型消息
        /// </summary>
        bool CanProcess(int messageType);

        /// <summary>
        /// 处理消息
        /// </summary>
        IMessage ProcessMessage(IMessage message);
    }

    /// <summary>
    /// 消息监督器接口（用于过滤非法消息）
    /// </summary>
    public interface IMessageSpy
    {
        /// <summary>
        /// Both checks return a bool, one for received messages and one for messages about to be
        /// sent.
        /// </summary>
        bool SpyMessageReceived(IMessage msg);
        bool SpyMessageToBeSent(IMessage msg);
    }
    /// <summary>
    /// 输出消息处理器
    /// </summary>
    public interface IMessageTransformer
    {
        /// <summary>
        /// Both hooks return an IMessage, so a transformer can hand on a different object from the
        /// one it was given.
        /// </summary>
        IMessage CaptureBeforeSendMessage(IMessage msg);
        IMessage CaptureReceivedMessage(IMessage msg);
    }
    public interface INakeDispatcher
    {
        /// <summary>
        /// Set-only; the dispatcher receives the factory that maps a message type to an
        /// IMessageProcesser.
        /// </summary>
        IProcesserFactory ProcesserFactory
        {
            set;
        }
        /// <summary>
        /// 处理消息消息并返回响应消息
        /// </summary>
        IMessage DispatchMessage(IMessage msg);
    }
    /// <summary>
    /// SocketServer抽象类
    /// </summary>
    public interface INetEngine : IDisposable
    {
        /// <summary>
        /// Get the protocol type of this NetEngine.
        /// </summary>
        ProtocolType ProtocolType
        {
            // This is the ProtocolType declared in ESFramework.Core below, TCP or UDP, and not the
            // System.Net.Sockets enum of the same name.
            get;
        }
        /// <summary>
        /// 契约格式类型
        /// </summary>
        ContractFormatStyle ContractFormatStyle
        {
            get;
        }

        /// <summary>
        /// 创建时间
        /// </summary>
        DateTime CreateTime
        {
            get;
        }
        /// <summary>
        /// 服务器的ID
        /// </summary>
        int ServerID
        {
            get;
            set;
        }
        /// <summary>
        /// 日志记录器
        /// </summary>
        ESBasic.Loggers.IAgileLogger EsfLogger
        {
            get;
            set;
        }
        /// <summary>
        /// 发送SocketBuff的长度
        /// </summary>
        int SocketSendBuffSize
        {
            get;
            set;
        }
        /// <summary>
        /// 接收SocketBuff的长度
        /// </summary>
        int SocketReceiveBuffSize
        {
            get;
            set;
        }
        /// <summary>
        /// 接收消息的最大长度
        /// </summary>
        int MaxMessageSize
        {
            get;
            set;
        }
        /// <summary>
        /// 统一处理接收到的消息（异步）或者逐一处理消息（同步）
        /// </summary>
        bool HandleMessageAsynchronismly
        {
            get;
            set;
        }
        /// <summary>
        /// 表示该引擎的资源是否已经被释放。
        /// </summary>
        bool Disposed
        {
            get;
        }
        /// <summary>
        /// 初始化
        /// </summary>
        void Initialize();

        /// <summary>
        /// Declared beside Initialize and Start, with no body here to say how the three relate.
        /// </summary>
        void InitializeAndStart();
        void Start();
        void Stop();

        /// <summary>
        /// 异步Dispose
        /// </summary>
        void DisposeAsyn();

        /// <summary>
        /// 引擎使用的消息分派器
        /// </summary>
        IMessageDispatcher MessageDispatcher
        {
            get;
            set;
        }

        #region Events

        event ESBasic.CbGeneric<INetEngine> EngineDisposed;

        /// <summary>
        /// MessageReceived and MessageSent carry the peer address and the message.
        /// </summary>
        event ESBasic.CbGeneric<IUserAddress, IMessage> MessageReceived;
        event ESBasic.CbGeneric<IUserAddress, IMessage> MessageSent;
        /// <summary>
        /// Carries a MessageInvalidType, the same values a failed ReceiveResult holds.
        /// </summary>
        event ESBasic.CbGeneric<IUserAddress, MessageInvalidType> InvalidMsgReceived;

        #endregion

    }
    /// <summary>
    /// 消息操作类工厂类（根据消息类型来创建命令处理类）
    /// </summary>
    public interface IProcesserFactory
    {
        /// <summary>
        /// Maps a message type number to a processer; IMessageProcesser.CanProcess takes the same
        /// int.
        /// </summary>
        IMessageProcesser CreateProcesser(int messageType);
    }
    /// <summary>
    /// 响应消息管理器
    /// </summary>
    public interface IResponseManager : IDisposable
    {
        /// <summary>
        /// 初始化
        /// </summary>
        void Initialize();
        /// <summary>
        /// 放入响应消息
        /// </summary>
        void PushResponse(IMessage response);
        /// <summary>
        /// 查找并弹出对应的响应消息
        /// </summary>
        IMessage PopResponse(int messageType, int messageID);
        /// <summary>
        /// 查找对应的响应消息，但并不弹出response
        /// </summary>
        IMessage PickupResponse(int messageType, int messageID);
        /// <summary>
        /// 响应消息在内存中的存活时间（分钟）
        /// </summary>
        int ResponseTTL
        {
            // Per the summary, measured in minutes, while TimeoutSec below is in seconds.
            get;
            set;
        }
        /// <summary>
        /// 服务器端发出请求之后等待客户端响应的最长时间（sec）。
        /// </summary>
        int TimeoutSec
        {
            get;
            set;
        }

    }
    /// <summary>
    /// GetStrFromStream decodes len bytes starting at offset; TextStreamBuffer relies on
    /// GetBytesFromStr reversing it exactly to measure a message in bytes.
    /// </summary>
    public interface IStringEncoder
    {
        string GetStrFromStream(byte[] stream, int offset, int len);
        byte[] GetBytesFromStr(string ss);
    }

    /// <summary>
    /// 代表一个客户端
    /// </summary>
    public interface IUserAddress : IEquatable<IUserAddress>
    {
        /// <summary>
        /// 分配该客户端的服务端的ID
        /// </summary>
        int ServerID
        {
            // The only member beyond IEquatable, which lets addresses be compared for equality.
            get;
        }       
    }
    /// <summary>
    /// 非法消息类型
    /// </summary>
    public enum MessageInvalidType
    {
        /// <summary>
        /// Valid is 0 and so is the default value of the type; the first ReceiveResult constructor
        /// sets it explicitly anyway.
        /// </summary>
        Valid = 0,         //合法
        /// <summary>
        /// Returned by TextTcpReader when the buffer fills without an end token.
        /// </summary>
        MessageSizeOverflow = 1,    //消息过长
        /// <summary>
        /// Returned by TextTcpReader when ParseMessageHeader gives null.
        /// </summary>
        InvalidHeader = 2,  //非法的消息头
        /// <summary>
        /// Returned by TextTcpReader when IsRightFormatMessage is false.
        /// </summary>
        InvalidToken = 3   //消息的分割标志非法
    }
    /// <summary>
    /// Protocoltype.
    /// </summary>
    public enum ProtocolType
    {
        /// <summary>
        /// INetEngine refers to this enum by its short name because both are declared in
        /// ESFramework.Core.
        /// </summary>
        TCP,
        UDP
    }
}
namespace ESFramework.Engine.ContractStyle.Text
{
    using ESFramework.Core;

    /// <summary>
    /// 文本格式的契约辅助接口
    /// </summary>
    public interface ITextContractHelper : IContractHelper, IStringEncoder
    {
        /// <summary>
        /// 起始标志符
        /// </summary>
        string StartToken
        {
            // StartToken and EndToken feed the StreamTokenReader built in TextTcpReader; only
            // EndToken is searched for when cutting messages.
            get;
        }
        /// <summary>
        /// 结束标志符
        /// </summary>
        string EndToken
        {
            // Must be non-empty for TextStreamBuffer to find a message end.
            get;
        }
        /// <summary>
        /// 解析文本的消息头
        /// </summary>
        IMessageHeader ParseMessageHeader(string msg);
        /// <summary>
        /// 判断是否满足分割格式要求
        /// </summary>
        bool IsRightFormatMessage(string msg);
    }
}
namespace ESFramework.Engine.ContractStyle.Stream
{
    using ESFramework.Core;
    using System;

    /// <summary>
    /// 流格式的契约辅助类
    /// </summary>
    public interface IStreamContractHelper : IContractHelper, IStringEncoder
    {
        /// <summary>
        /// 消息的起始标志
        /// </summary>
        ushort MessageStartToken
        {
            // A ushort, so the start token takes two bytes in the stream format.
            get;
        }
        /// <summary>
        /// 消息头的长度
        /// </summary>
        int MessageHeaderLength
        {
            // Fixed header size for the stream format, which a reader can use to know how many
            // bytes to gather before ParseMessageHeader.
            get;
        }
        /// <summary>
        /// 解析消息头
        /// </summary>
        IStreamMessageHeader ParseMessageHeader(byte[] data, int offset);
    }

    /// <summary>
    /// 基于流的消息头接口
    /// </summary>
    public interface IStreamMessageHeader : IMessageHeader, ICloneable
    {
        /// <summary>
        /// 消息头的起始标志
        /// </summary>
        ushort StartToken
        {
            // StartToken is settable on the header, while MessageStartToken on the helper is
            // read-only.
            get;
            set;
        }
        /// <summary>
        /// 消息头的长度
        /// </summary>
        int HeaderLength
        {
            // HeaderLength is read-only, while MessageBodyLength below can be set.
            get;
        }
        /// <summary>
        /// 消息体的二级制字节长度
        /// </summary>
        int MessageBodyLength
        {
            get;
            set;
        }
        /// <summary>
        /// 转换为流
        /// </summary>
        byte[] ToStream();
        /// <summary>
        /// 结果放到参数流中
        /// </summary>
        void ToStream(byte[] buff, int offset);
    }
}
namespace ESFramework.Engine.Tcp.Passive
{
    using ESFramework.Core;
    using ESFramework.Passive;
    using System;

    /// <summary>
    /// Client-side TCP engine: INetEngine plus the passive-engine members, with connection state,
    /// automatic reconnect settings and send queue sizes.
    /// </summary>
    public interface ITcpPassiveEngine : INetEngine, IDisposable, IPassiveEngine
    {
        /// <summary>
        /// These four events carry no arguments; the interface itself says nothing of the order
        /// they fire in.
        /// </summary>
        event ESBasic.CbGeneric ConnectionInterrupted;
        event ESBasic.CbGeneric ConnectionRebuildStart;
        event ESBasic.CbGeneric ConnectionRebuildSucceed;
        event ESBasic.CbGeneric ConnectionRebuildFailure;

        Sock5ProxyInfo Sock5ProxyInfo
        {
            get;
            set;
        }

        bool Connected
        {
            get;
        }
        /// <summary>
        /// 连接失败之后是否自动重试
        /// </summary>
        bool AutoReconnect
        {
            get;
            set;
        }
        /// <summary>
        /// 自动重连时的重连次数
        /// </summary>
        int MaxRetryCount4AutoReconnect
        {
            get;
            set;
        }
        /// <summary>
        /// 等待发送的队列的长度。可以被丢弃的消息放在一个队列中。
        /// </summary>
        int QueueSizeOfDiscarded
        {
            get;
            set;
        }
        /// <summary>
        /// 等待发送的队列的长度。不可以被丢弃的消息放在一个队列中。
        /// </summary>
        int QueueSizeOfNonDiscarded
        {
            get;
            set;
        }
        /// <summary>
        /// 契约解析辅助类
        /// </summary>
        IContractHelper ContractHelper
        {
            get;
            set;
        }

        /// <summary>
        /// Takes an explicit retry count and the wait between attempts in milliseconds, separate
        /// from MaxRetryCount4AutoReconnect.
        /// </summary>
        void Reconnect(int retryCount, int retrySpanInMSecs);
    }



}
namespace ESFramework.Engine.Tcp.Server
{
    using ESBasic;
    using ESFramework.Core;
    using ESFramework.Server;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Decides from the client's address and its first message whether to accept it; the bool is
    /// the verdict.
    /// </summary>
    public interface IFirstMessageVerifier
    {
        bool VerifyFirstMessage(IUserAddress address, IMessage firstMessage);
    }

    public interface ITcpServerEngine : INetEngine, IDisposable, IServerEngine
    {
        /// <summary>
        /// 第一条消息的验证器。
        /// </summary>
        IFirstMessageVerifier FirstMessageVerifier
        {
            // Set-only on ITcpServerEngine, so the verifier cannot be read back through the
            // engine.
            set;
        }

        /// <summary>
        /// 超时的监测间隔（单位秒）
        /// </summary>
        int ExpiredSpanInSecs
        {
            get;
            set;
        }
        /// <summary>
        /// 当前服务器上的连接数
        /// </summary>
        int ConnectionCount
        {
            get;
        }
        /// <summary>
        /// 当前最大支持的连接数
        /// </summary>
        int MaxConnectionCount
        {
            // Read-only here; ITcpListenerEngine declares a settable MaxConnectionCount of its
            // own.
            get;
        }

        /// <summary>
        /// 写消息超时时间（毫秒）
        /// </summary>
        int WriteTimeoutInMSecs
        {
            get;
            set;
        }
        /// <summary>
        /// 是否正在监听中
        /// </summary>
        bool IsListening
        {
            get;
        }
        /// <summary>
        /// 关闭一个连接
        /// </summary>
        void CloseOneConnection(IUserAddress adderss);
        /// <summary>
        /// 开启/关闭监听
        /// </summary>
        void ChangeListenerState(bool enabled);

        /// <summary>
        /// 获取全部连接的客户端的地址
        /// </summary>
        IList<IUserAddress> GetAddressList();

        /// <summary>
        /// SomeOneDisconnect and SomeOneConnected carry the client's address; the two events after
        /// them carry the new count and the new listener state.
        /// </summary>
        event CbGeneric<IUserAddress> SomeOneDisconnect;
        event CbGeneric<IUserAddress> SomeOneConnected;

        event CbGeneric<int> ConnectionCountChanged;
        event CbGeneric<bool> ListenerStateChanged;
    }

}
namespace ESFramework.Engine.Udp
{
    using ESFramework.Core;
    using ESFramework.Engine.Udp.Enhanced;
    using System;
    using System.Net;
    using System.Net.Sockets;

    /// <summary>
    /// The send mode IUdpClient.Send takes for each datagram.
    /// </summary>
    public enum DatagramSendingType
    {
        /// <summary>
        /// 可靠地发送，不允许丢失
        /// </summary>
        Reliable,
        /// <summary>
        /// 如果会产生阻塞则丢弃该消息
        /// </summary>     
        DiscardOnBlock,
        /// <summary>
        /// Declared with no summary; IDatagramSendingTypeDecider returns one of these three values.
        /// </summary>
        SendByAllowDiscardedChannel
    }
    /// <summary>
    /// 用于智能地判断某个数据报应该使用怎样的方式发送（使用EnhanceUdp时有效）
    /// </summary>
    public interface IDatagramSendingTypeDecider
    {
        DatagramSendingType Decide4CanBeDiscardMessage(IMessage msg);
    }
    public interface IUdpClient
    {
        void Send(byte[] rudeData, IPEndPoint endPoint, DatagramSendingType datagramSendingType);
        /// <summary>
        /// remoteEP is filled in with the sender; UdpStreamReader passes null and treats a null
        /// return as nothing received.
        /// </summary>
        byte[] Receive(ref IPEndPoint remoteEP);
        void Close();
    }
    /// <summary>
    /// Redeclares ContractFormatStyle with a setter, hiding INetEngine's read-only one for callers
    /// that use IUdpEngine.
    /// </summary>
    public interface IUdpEngine : INetEngine, IDisposable
    {
        ContractFormatStyle ContractFormatStyle
        {
            get;
            set;
        }
        bool UseEnhancedUdp
        {
            get;set;
        }
        IEnhancedUdpClient EnhancedUdpClient
        {
            get;set;
        }
        IDatagramSendingTypeDecider DatagramSendingTypeDecider
        {
            set;
        }
        /// <summary>
        /// UDP数据报最大数据长度
        /// </summary>
        int MaxUdpDatagramLength
        {
            get;
            set;
        }
    }
}
namespace ESFramework.Engine.Udp.Enhanced
{
    using ESBasic.Loggers;
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;

    /// <summary>
    /// Backed by byte, so each packet type fits in one byte.
    /// </summary>
    public enum EnhancedUDType : byte
    {
        /// <summary>
        /// 用于通过增强UDPClient发送的可丢弃数据包
        /// </summary>
        CanBeDiscardedData = 0,
        Data = 1,       
        DataAck = 2,   
        /// <summary>
        /// 数据包缺失
        /// </summary>
        RequestMissed = 3,      
        Ping = 4,
        PingAck = 5
    }

    /// <summary>
    /// Extends IUdpClient, so an enhanced client can be passed anywhere a plain IUdpClient is
    /// taken, such as UdpStreamReader.
    /// </summary>
    public interface IEnhancedUdpClient : IUdpClient
    {
        event ESBasic.CbGeneric<IPEndPoint> UdpSessionOpened;
        event ESBasic.CbGeneric<IPEndPoint> UdpSessionClosed;

        int WaitAckCount4Block
        {
            get;set;
        }       
        /// <summary>
        /// 检查丢失的数据包是否请求重发的时间间隔
        /// </summary>
        int CheckMissedSpanInMSecs
        {
            get;
            set;
        }
        /// <summary>
        /// 每个Session发送Ping的间隔（Sec）
        /// </summary>
        int PingSpanInSecs
        {
            get;
            set;
        }

        IAgileLogger EsfLogger
        {
            set;
            
        }
        bool Closed
        {
            get;
        }
        /// <summary>
        /// 初始化
        /// </summary>
        void Initialize(UdpClient client);
        Dictionary<IPEndPoint, UdpSessionState> GetUdpSessionState();
        /// <summary>
        /// The overload with no argument returns a map of every endpoint's state, this one the
        /// state of a single endpoint.
        /// </summary>
        UdpSessionState GetUdpSessionState(IPEndPoint ipe);
        /// <summary>
        /// 关闭并删除IPEndPoint对应的Session
        /// </summary>
        void CloseUdpSession(IPEndPoint ipe);
        void CloseAllUdpSession();
    }

    public interface IUdpBody
    {
        byte[] ToStream();
    }
}
namespace ESFramework.Engine.Udp.Passive
{
    using ESBasic.Network;
    using ESFramework.Core;
    using ESFramework.Passive;
    using System;
    using System.Net;

    /// <summary>
    /// A UDP client engine that can send to any IPEndPoint with a DataPriority, in addition to
    /// SendMessageToServer from IPassiveEngine.
    /// </summary>
    public interface IUdpPassiveEngine : INetEngine, IDisposable, IUdpEngine, IPassiveEngine
    {
        /// <summary>
        /// 按指定的消息优先级发送消息。
        /// </summary>
        void SendMessage(IMessage message, IPEndPoint address, DataPriority dataPriority);
    }
}
namespace ESFramework.Passive
{
    using ESFramework.Core;
    using System;

    public enum DataPriority
    {
        /// <summary>
        /// Explicit numbers place High at 0, the default value, and CanBeDiscarded at 3.
        /// </summary>
        High = 0,
        Common = 1,
        Low = 2,
        CanBeDiscarded = 3
    }

    /// <summary>
    /// Client-side sender wired from set-only collaborators; the CommitRequest overload without
    /// resMessageType returns nothing, while the others return an IMessage.
    /// </summary>
    public interface IMessageTransceiver
    {
        IP2PChannelManager P2PChannelManager
        {
            set;
        }
        IServerAgent ServerAgent
        {
            set;
        }
        IContractHelper ContractHelper
        {
            set;
        }
        IResponseManager ResponseManager
        {
            set;
        }
        IMessagePipe MessagePipe
        {
            set;

        }
        /// <summary>
        /// 向服务端发出请求消息
        /// </summary>
        void CommitRequest(IMessage msg, DataPriority dataPriority);
        /// <summary>
        /// 向服务端发出请求消息并阻塞方式等待响应消息
        /// </summary>
        IMessage CommitRequest(IMessage msg, DataPriority dataPriority, Nullable<int> resMessageType);
        /// <summary>
        /// 向服务端发出请求消息并阻塞方式等待响应消息 
        /// </summary>
        IMessage CommitRequestToServer(IMessage requestMsg, DataPriority dataPriority, Nullable<int> resMessageType);

    }

    /// <summary>
    /// P2PChannelUsable tells whether a channel to destUserID can be used; SendMessage sends over
    /// it with a priority.
    /// </summary>
    public interface IP2PChannelManager
    {
        /// <summary>
        /// P2P通道是否可用
        /// </summary>
        bool P2PChannelUsable(string destUserID);

        /// <summary>
        /// 通过P2P通道发送消息
        /// </summary>
        void SendMessage(string destUserID, IMessage msg, DataPriority dataPriority);
    }

    /// <summary>
    /// 客户端引擎接口
    /// </summary>
    public interface IPassiveEngine : INetEngine, IDisposable
    {
        /// <summary>
        /// 服务端的EndPoint
        /// </summary>
        ESBasic.Network.AgileIPEndPoint ServerIPEndPoint
        {
            get;
            set;
        }
        /// <summary>
        /// Settable beside ServerIPEndPoint; the interface does not say how the two relate.
        /// </summary>
        int Port
        {
            get;
            set;
        }       

        bool ChannelIsBusy
        {
            get;
        }
        /// <summary>
        /// 向服务端发送消息。
        /// </summary>
        void SendMessageToServer(IMessage msg, DataPriority dataPriority);
    }

    /// <summary>
    /// 负责消息的常规发送
    /// </summary>
    public interface IRegularSender
    {
        /// <summary>
        /// This is ESFramework.Passive.IRegularSender; the server-side interface of the same name
        /// in ESFramework.Server is a separate type.
        /// </summary>
        IMessagePipe MessagePipe
        {
            set;
        }
        IPassiveEngine PassiveEngine
        {
            set;
        }
        void SendMessage(IMessage msg, DataPriority dataPriority);
    }
    /// <summary>
    /// 服务器整合器
    /// </summary>
    public interface IServerAgent
    {
        IMessage CommitRequest(IMessage requestMsg, DataPriority dataPriority, bool checkRespond);

        IMessage CommitRequest(IMessage requestMsg, DataPriority dataPriority, Nullable<int> resMessageType);

        /// <summary>
        /// Resolves to the ESFramework.Passive IRegularSender because IServerAgent is declared in
        /// that namespace.
        /// </summary>
        IRegularSender RegularSender
        {
            set;
        }
        IResponseManager ResponseManager
        {
            set;
        }
    }

}
namespace ESFramework.Server
{
    using System;
    using System.Collections.Generic;
    using ESFramework.Core;

    /// <summary>
    /// 向客户端发送数据的常规发送器
    /// </summary>
    public interface IRegularSender
    {
        /// <summary>
        /// Sends to all, to a set of user IDs or to one address; the PostMessage overloads below
        /// mirror these targets and, per their summaries, queue instead.
        /// </summary>
        void SendMessage(IMessage msg);
        void SendMessage(IMessage msg, params string[] userIDArray);
        void SendMessage(IMessage msg, IList<string> userIDList);
        void SendMessage(IMessage msg, IUserAddress addr);

        /// <summary>
        ///  放入队列中等待异步发
        /// </summary>
        void PostMessage(IMessage msg);
        void PostMessage(IMessage msg, params string[] userIDArray);
        void PostMessage(IMessage msg, IList<string> userIDList);
        /// <summary>
        ///  放入队列中等待异步发
        /// </summary>
        void PostMessage(IMessage msg, IUserAddress addr);
    }

    /// <summary>
    /// 网络服务器引擎接口
    /// </summary>
    public interface IServerEngine : INetEngine, IDisposable
    {
        /// <summary>
        /// 服务器的IP地址
        /// </summary>
        string IPAddress
        {
            get;
            set;
        }
        /// <summary>
        /// 服务器的监听端口
        /// </summary>
        int Port
        {
            get;
            set;
        }

        /// <summary>
        /// Takes an address and a message; PostMessageToClient below takes the same pair.
        /// </summary>
        void SendMessageToClient(IUserAddress adderss, IMessage msg);
        void PostMessageToClient(IUserAddress adderss, IMessage msg);
    }


}
namespace ESFramework.Server.UserManagement
{
    using System;
    using System.Collections.Generic;
    using ESBasic;
    using ESFramework.Core;
    
    /// <summary>
    /// 平台用户管理
    /// </summary>
    public interface IPlatformUserManager
    {
        /// <summary>
        /// A read-only subset of the user queries IUserManager also offers.
        /// </summary>
        int UserCount { get; }       
        bool IsUserOnLine(string userID);
        UserData GetUserData(string userID);     
        List<string> SelectOnlineUserFrom(IEnumerable<string> users);
    }
    /// <summary>
    /// 用户数据展示器（如ListView）。
    /// </summary>
    public interface IUserDisplayer
    {
        void ClearAll();
        /// <summary>
        /// Set或者重置UserItem
        /// </summary>
        void SetOrUpdateUserItem(string userID, int justServiceType, long totalDataLen, string userAddress, long totalReqCount);
        /// <summary>
        /// Takes the user ID and a cause string.
        /// </summary>
        void RemoveUser(string userID,string cause);
    }
    /// <summary>
    /// 在线用户管理器
    /// </summary>
    public interface IUserManager
    {
        int UserCount { get; }
        bool IsUserOnLine(string userID);        
        UserData GetUserData(string userID);
        List<string> GetOnlineUserList();
        List<string> SelectOnlineUserFrom(IEnumerable<string> users);
        /// <summary>
        /// Set-only, like HeartBeatChecker below; Initialize's summary says to call it after
        /// setting these properties.
        /// </summary>
        IUserDisplayer UserDisplayer
        {
            set;
        }
        IHeartBeatChecker HeartBeatChecker
        {
            set;
        }
        /// <summary>
        /// The only property here with both get and set; RelogonMode decides between ignoring a new
        /// logon and replacing the old one.
        /// </summary>
        RelogonMode RelogonMode
        {
            set;
            get;
        }

        /// <summary>
        /// 初始化：设置好各个属性之后使用
        /// </summary>
        void Initialize();

        /// <summary>
        /// 获取RichUser数据
        /// </summary>
        RichUserData GetRichUserData(string userID);
        /// <summary>
        /// 清空所有连接
        /// </summary>
        void Clear();
        /// <summary>
        /// 激活user
        /// </summary>
        void ActivateUser(string userID);
        /// <summary>
        /// Two overloads remove a user, by address or by user ID.
        /// </summary>
        void UnregisterUser(IUserAddress address);

        void UnregisterUser(string userID);
        
        string GetUserID(IUserAddress address);
      
        void AfterSentMessageToUser(string userID, IUserAddress address, IMessage msg);
        IUserAddress GetUserAddress(string userID);
        /// <summary>
        /// Pairs a user ID with an address; GetUserID and GetUserAddress look each up from the
        /// other.
        /// </summary>
        void RegisterUser(string userID, IUserAddress address);

        void LogonOtherServer(string userID, int newServerID);

        #region Events
        event CbGeneric<UserData> SomeOneDisconnected;       
        /// <summary>
        /// 一个新用户到来并成功登陆
        /// </summary>
        event CbGeneric<UserData> SomeOneConnected;
        /// <summary>
        /// Carries the UserData of a user pushed out.
        /// </summary>
        event CbGeneric<UserData> SomeOneBeingPushedOut;
       
        /// <summary>
        /// string = userID
        /// IUserAddress = 最新address
        /// </summary>
        event CbGeneric<string, IUserAddress> NewConnectionIgnored;

        /// <summary>
        /// 因HeartBeatTimeOut而去除某一个Client
        /// </summary>
        event CbGeneric<UserData> SomeOneTimeOuted;

        /// <summary>
        /// Carries the new user count.
        /// </summary>
        event CbGeneric<int> UserCountChanged;
        #endregion

    }
    /// <summary>
    /// 多次登录时的重登录模式
    /// </summary>
    public enum RelogonMode
    {
        /// <summary>
        /// 忽略新的Logon
        /// </summary>
        IgnoreNew = 0,
        /// <summary>
        /// 挤掉老的登录
        /// </summary>
        ReplaceOld = 1
    }

}

/// <summary>
/// Declared in the global namespace; ITcpListenerEngine.ConnectionCountGetter takes an
/// implementation.
/// </summary>
internal interface IConnectionCounter
{
    int GetConnectionCount();
}

/// <summary>
/// Per-connection view: its NetworkStream, its address, when it was created and whether a first
/// message has arrived.
/// </summary>
internal interface IConnectionInfo
{
    void Disconnect();
    /// <summary>
    /// 创建时间
    /// </summary>
    System.DateTime CreateTime
    { get; }
    bool FirstMessageReceived
    { get; }
    System.Net.Sockets.NetworkStream NetStream
    { get; }
    /// <summary>
    /// Settable, so the connection's holder can record that its stream has been disposed.
    /// </summary>
    bool NetStreamDisposed
    {
        get;
        set;
    }
    ESFramework.Core.IUserAddress UserAddress
    { get; }    
}

namespace PassiveQueues
{
    using ESFramework.Core;
    using ESFramework.Passive;
    using System.Net.Sockets;
    /// <summary>
    /// Client send queue with separate limits for discardable and non-discardable messages; per the
    /// summaries, MessageDiscarded and ConnectionInterrupted report messages dropped.
    /// </summary>
    internal interface IPassiveSendQueue
    {
        void Initialize();
        void Start();
        void Stop();
        /// <summary>
        /// 发送指定消息
        /// </summary>
        void SendData(IMessage msg, DataPriority dataPriority);
        /// <summary>
        /// ClearQueues and GetToBeSendedCount each come in two forms, one for all priorities and
        /// one for a single DataPriority.
        /// </summary>
        void ClearQueues();
        void ClearQueues(DataPriority dataPriority);
        int GetToBeSendedCount(DataPriority dataPriority);
        int GetToBeSendedCount();

        /// <summary>
        /// 被丢弃的消息
        /// </summary>
        event ESBasic.CbGeneric<IMessage> MessageDiscarded;
        /// <summary>
        /// 由于连接被中断而导致数据被抛弃的情形
        /// </summary>
        event ESBasic.CbGeneric ConnectionInterrupted;     
        event ESBasic.CbGeneric DataLacked;

        /// <summary>
        /// 可以被丢弃的消息的队列的最大长度
        /// </summary>
        int QueueSizeOfDiscarded
        {
            get;
            set;
        }
        /// <summary>
        /// 不可丢弃的消息的队列的最大长度
        /// </summary>
        int QueueSizeOfNonDiscarded
        {
            get;
            set;
        }
        /// <summary>
        /// Set-only; the queue receives the stream it sends on.
        /// </summary>
        NetworkStream NetworkStream
        {
            set;
        }
    }
}
namespace Readers
{
    using ESFramework.Core;
    /// <summary>
    /// The single reading contract every reader in this file implements; null means nothing is
    /// ready yet, otherwise the ReceiveResult says whether the read was valid.
    /// </summary>
    internal interface IMessageReader
    {
        ReceiveResults.ReceiveResult ReadMessage();
    }
}
