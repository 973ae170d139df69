using System;
using System.Collections.Generic;
using ESBasic.Loggers;
using ESFramework;
using ESFramework.Core;
using Xunit;

namespace Tests.Framework
{
    internal class FakeMessage : IMessage
    {
        public FakeMessage(int type, string tag) { this.Header = new FakeHeader { MessageType = type }; this.Tag = tag; }
        public string Tag;
        public IUserAddress SourceAddress { get { return null; } }
        public IMessageHeader Header { get; private set; }
        public int GetMessageLength() { return 0; }
        public byte[] ToStream() { return new byte[0]; }
    }

    internal class FakeHeader : IMessageHeader
    {
        public string UserID { get; set; }
        public string DestUserID { get; set; }
        public int MessageType { get; set; }
        public int MessageID { get; set; }
        public IStringEncoder StringEncoder { get { return DefaultStringEncoder.Instance; } }
        public object Clone() { return this.MemberwiseClone(); }
    }

    internal class TagTransformer : IMessageTransformer
    {
        private string name;
        public TagTransformer(string name) { this.name = name; }
        public IMessage CaptureReceivedMessage(IMessage msg) { ((FakeMessage)msg).Tag += ">" + this.name; return msg; }
        public IMessage CaptureBeforeSendMessage(IMessage msg) { ((FakeMessage)msg).Tag += "<" + this.name; return msg; }
    }

    internal class RefusingSpy : IMessageSpy
    {
        public bool SpyMessageReceived(IMessage msg) { return false; }
        public bool SpyMessageToBeSent(IMessage msg) { return false; }
    }

    internal class TypeProcesser : IMessageProcesser
    {
        public int Type;
        public Func<IMessage, IMessage> Handle = m => m;
        public bool CanProcess(int messageType) { return messageType == this.Type; }
        public IMessage ProcessMessage(IMessage message) { return this.Handle(message); }
    }

    internal class ListLogger : IAgileLogger
    {
        public List<Exception> Logged = new List<Exception>();
        public void Log(Exception ee, string location, ErrorLevel level) { this.Logged.Add(ee); }
    }

    public class CoreTests
    {
        [Fact]
        public void MessagePipe_RefusingSpyGivesNullAndRaisesMessageForbidden()
        {
            MessagePipe pipe = new MessagePipe();
            pipe.GatewayMessageSpy = new RefusingSpy();
            List<IMessage> forbidden = new List<IMessage>();
            pipe.MessageForbidden += forbidden.Add;
            FakeMessage msg = new FakeMessage(1, "");

            Assert.Null(pipe.PipeInMessage(msg));
            Assert.Null(pipe.PipeOutMessage(msg));
            Assert.Equal(new IMessage[] { msg, msg }, forbidden);
        }

        [Fact]
        public void MessagePipe_TransformersRunInOrderInAndInReverseOut()
        {
            MessagePipe pipe = new MessagePipe();
            ContainerStyleTransformer transformer = new ContainerStyleTransformer();
            transformer.TransformerList = new List<IMessageTransformer> { new TagTransformer("a"), new TagTransformer("b") };
            pipe.MessageTransformer = transformer;

            Assert.Equal(">a>b", ((FakeMessage)pipe.PipeInMessage(new FakeMessage(1, ""))).Tag);
            Assert.Equal("<b<a", ((FakeMessage)pipe.PipeOutMessage(new FakeMessage(1, ""))).Tag);
        }

        [Fact]
        public void ProcesserFactory_GivesTheFirstThatCanProcessThenTheCachedOne()
        {
            TypeProcesser first = new TypeProcesser { Type = 5 };
            TypeProcesser second = new TypeProcesser { Type = 5 };
            List<IMessageProcesser> list = new List<IMessageProcesser> { new TypeProcesser { Type = 4 }, first, second };
            ProcesserFactory factory = new ProcesserFactory(list);

            Assert.Same(first, factory.CreateProcesser(5));
            list.Remove(first);
            Assert.Same(first, factory.CreateProcesser(5));
            Assert.Null(factory.CreateProcesser(6));
        }

        [Fact]
        public void NakeDispatcher_WithoutProcesserThrows()
        {
            NakeDispatcher dispatcher = new NakeDispatcher(new ProcesserFactory(new TypeProcesser { Type = 1 }));
            Assert.Throws<Exception>(() => dispatcher.DispatchMessage(new FakeMessage(2, "")));
        }

        [Fact]
        public void MessageDispatcher_PipesInDispatchesAndPipesOut()
        {
            MessagePipe pipe = new MessagePipe();
            pipe.MessageTransformer = new TagTransformer("t");
            TypeProcesser processer = new TypeProcesser { Type = 1, Handle = m => new FakeMessage(2, ((FakeMessage)m).Tag + "|") };
            MessageDispatcher dispatcher = new MessageDispatcher(new NakeDispatcher(new ProcesserFactory(processer)), pipe);

            Assert.Equal(">t|<t", ((FakeMessage)dispatcher.DispatchMessage(new FakeMessage(1, ""))).Tag);
        }

        [Fact]
        public void MessageDispatcher_LogsAProcessersExceptionAndGivesNull()
        {
            InvalidOperationException failure = new InvalidOperationException();
            TypeProcesser processer = new TypeProcesser { Type = 1, Handle = m => { throw failure; } };
            MessageDispatcher dispatcher = new MessageDispatcher(new NakeDispatcher(new ProcesserFactory(processer)), new MessagePipe());
            ListLogger logger = new ListLogger();
            dispatcher.EsfLogger = logger;

            Assert.Null(dispatcher.DispatchMessage(new FakeMessage(1, "")));
            Assert.Equal(new Exception[] { failure }, logger.Logged);
        }

        [Fact]
        public void Licence_FreeUserPassesAndAnotherNameThrows()
        {
            AuthorizationVerifier.SetAuthorizedUser(AuthorizationVerifier.FreeUser, "");
            Assert.Throws<Exception>(() => AuthorizationVerifier.SetAuthorizedUser("SomeoneElse", "key"));
        }
    }
}
