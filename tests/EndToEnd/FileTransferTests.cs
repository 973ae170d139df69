/*
 * Exercises the server's file receiving and relaying with a raw TCP client that speaks the stream
 * contract format itself, in place of a client engine. PlainClient logs on while it is
 * constructed, then writes messages built by StreamPlusContractHelper and reads replies header
 * first. The tests announce a file with BeginSendFile and read the RejectOrAcceptFile reply. They
 * then stream FilePackage chunks and poll the disk within a bounded wait before asserting what the
 * server left there. Each test uses unique file and folder names so runs don't collide.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using ESBasic.Network;
using ESFramework.Core;
using ESFramework.Engine.ContractStyle.Stream;
using ESPlus.Application.Basic;
using ESPlus.Application.FileTransfering;
using ESPlus.Core;
using ESPlus.FileTransceiver;
using Xunit;

namespace Tests.EndToEnd
{
    /// <summary>
    /// Returning null from ReadyToAcceptFile is what the refusal test relies on to get a reply
    /// whose Agree is false; the receiver response callback does nothing.
    /// </summary>
    internal class RefusingFileHandler : IFileBusinessHandler
    {
        public string ReadyToAcceptFile(string senderID, string fileName, long fileLength, string comment, string fileID, ResumedFileItem resumedFileItem) { return null; }
        public void OnResponseOfReceiver(TransmittingFileInfo info, bool agreed) { }
    }

    /// <summary>
    /// The sending side (002's client side, out of the build) played by a plain TCP client with the
    /// server's own contract helper and contracts.
    /// </summary>
    internal class PlainClient : IDisposable
    {
        /// <summary>
        /// Helper and FileRoom are static, so every PlainClient and every test shares them.
        /// </summary>
        public static readonly StreamPlusContractHelper Helper = new StreamPlusContractHelper();
        /// <summary>
        /// FileRoom is built once through NewFileRoom, so its message types are initialized before
        /// any test reads them.
        /// </summary>
        public static readonly FileMessageTypeRoom FileRoom = NewFileRoom();
        private TcpClient tcpClient;
        private NetworkStream stream;
        /// <summary>
        /// Stamped as the sender into the header of every message this client sends.
        /// </summary>
        public string UserID;

        private static FileMessageTypeRoom NewFileRoom()
        {
            FileMessageTypeRoom room = new FileMessageTypeRoom();
            // Initialize must run before the room's message type properties are read.
            room.Initialize();
            return room;
        }

        public PlainClient(int port, string userID)
        {
            this.UserID = userID;
            this.tcpClient = new TcpClient("127.0.0.1", port);
            this.stream = this.tcpClient.GetStream();
            BasicMessageTypeRoom basicRoom = new BasicMessageTypeRoom();
            basicRoom.Initialize();
            // Logs on with empty credentials and an empty destination, which addresses the server.
            this.Send(basicRoom.Logon, new ReqLogonContract("", ""), "");
            // The constructor fails the test unless the logon reply reports Succeed, so every
            // later Send comes from a logged-on user.
            Assert.Equal(LogonResult.Succeed, Helper.ParseBody<ResLogonContract>(this.Read()).LogonResult);
        }

        public void Send<TBody>(int messageType, TBody body, string destID) where TBody : class
        {
            // An empty destID addresses the server itself; a user ID makes the server relay the
            // message to that user, as the relay test shows.
            byte[] bytes = Helper.CreateMessage(this.UserID, messageType, body, destID).ToStream();
            this.stream.Write(bytes, 0, bytes.Length);
        }

        public IMessage Read()
        {
            // Bounds each read on the stream to 10 seconds, so a reply that never comes doesn't
            // block the test indefinitely.
            this.stream.ReadTimeout = 10000;
            // Reads exactly one header's worth of bytes, then exactly as many body bytes as the
            // header announces. A body length of 0 reads nothing and leaves the body null.
            IStreamMessageHeader header = Helper.ParseMessageHeader(NetHelper.ReceiveData(this.stream, StreamMessageHeader.HeaderLength), 0);
            byte[] body = header.MessageBodyLength > 0 ? NetHelper.ReceiveData(this.stream, header.MessageBodyLength) : null;
            return new StreamMessage(header, body, 0, null);
        }

        public void Dispose()
        {
            // Closing the connection is how the mid-file test makes the sender vanish before its
            // last package.
            this.tcpClient.Close();
        }
    }

    public class FileTransferTests
    {
        /// <summary>
        /// A fresh folder under the temp path, named by a new GUID, so each test's files are
        /// isolated.
        /// </summary>
        private static string NewDirectory()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void FileToTheServer_ArrivesByteForByteInTheServersFolderUnderTheCommentsFileName()
        {
            int port;
            Harness.StartServer(out port);
            string dir = NewDirectory();
            string name = Guid.NewGuid() + ".bin";
            // The server is expected to save under its own current directory using only the file
            // name from the comment, not the comment's folder.
            string savePath = Path.GetFullPath(name);
            byte[] content = new byte[10000];
            // A fixed seed gives the same 10000 bytes on every run.
            new Random(1).NextBytes(content);

            using (PlainClient sender = new PlainClient(port, "sender"))
            {
                // The fourth argument is the comment and carries a full path into dir; its file
                // name is what the server saves under.
                sender.Send(PlainClient.FileRoom.BeginSendFile, new BeginSendFileContract("/home/sender/origin.bin", content.Length, DateTime.Now, Path.Combine(dir, name), "file1"), "");
                IMessage reply = sender.Read();
                Assert.Equal(PlainClient.FileRoom.RejectOrAcceptFile, reply.Header.MessageType);
                RejectOrAcceptFileContract answer = PlainClient.Helper.ParseBody<RejectOrAcceptFileContract>(reply);
                Assert.True(answer.Agree);
                Assert.Equal("file1", answer.FileID);

                // Splits 10000 bytes into chunks at offsets 0, 4096 and 8192, of lengths 4096,
                // 4096 and 1808. Only the third chunk reaches 10000, so it alone carries the
                // last-package flag.
                for (int offset = 0; offset < content.Length; offset += 4096)
                {
                    byte[] data = new byte[Math.Min(4096, content.Length - offset)];
                    Buffer.BlockCopy(content, offset, data, 0, data.Length);
                    sender.Send(PlainClient.FileRoom.FilePackageData, new FilePackageContract(new FilePackage("file1", data, offset + data.Length == content.Length)), "");
                }
                // Polls up to 100 times at 100 ms, about 10 seconds, for the saved file to appear.
                for (int i = 0; i < 100 && !File.Exists(savePath); i++)
                {
                    Thread.Sleep(100);
                }
            }
            // The file must match byte for byte, and dir must stay empty, which proves the
            // comment's folder was ignored.
            Assert.Equal(content, File.ReadAllBytes(savePath));
            Assert.Empty(Directory.GetFiles(dir));
            File.Delete(savePath);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void HandlerThatReturnsNull_MakesTheReplyRefuseAndWritesNothing()
        {
            int port;
            // The named argument skips the other optional parameters, so only the file handler
            // differs from the defaults.
            Harness.StartServer(out port, fileHandler: new RefusingFileHandler());
            string dir = NewDirectory();

            using (PlainClient sender = new PlainClient(port, "sender"))
            {
                sender.Send(PlainClient.FileRoom.BeginSendFile, new BeginSendFileContract("origin.bin", 3, DateTime.Now, Path.Combine(dir, "saved.bin"), "file2"), "");
                Assert.False(PlainClient.Helper.ParseBody<RejectOrAcceptFileContract>(sender.Read()).Agree);
                // Sends a complete, final package even though the file was refused. Nothing may be
                // written for it, which the empty folder checks after a 300 ms wait.
                sender.Send(PlainClient.FileRoom.FilePackageData, new FilePackageContract(new FilePackage("file2", new byte[] { 1, 2, 3 }, true)), "");
                Thread.Sleep(300);
            }
            Assert.Empty(Directory.GetFiles(dir));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SenderWhoClosesMidFile_LeavesNoTempFileAndNoSavedFile()
        {
            int port;
            Harness.StartServer(out port);
            string savePath = Path.GetFullPath(Guid.NewGuid() + ".bin");

            using (PlainClient sender = new PlainClient(port, "sender"))
            {
                // Here the comment is a bare file name, so the server's save path is the same full
                // path as savePath. The file announces 6 bytes, but only 3 are sent, and not as
                // the last package.
                sender.Send(PlainClient.FileRoom.BeginSendFile, new BeginSendFileContract("origin.bin", 6, DateTime.Now, Path.GetFileName(savePath), "file4"), "");
                Assert.True(PlainClient.Helper.ParseBody<RejectOrAcceptFileContract>(sender.Read()).Agree);
                sender.Send(PlainClient.FileRoom.FilePackageData, new FilePackageContract(new FilePackage("file4", new byte[] { 1, 2, 3 }, false)), "");
            }
            // Once the sender's connection has closed, waits up to about 10 seconds for the
            // server's ".temp" file to disappear. After that, neither the temporary file nor a
            // saved file may remain.
            for (int i = 0; i < 100 && File.Exists(savePath + ".temp"); i++)
            {
                Thread.Sleep(100);
            }
            Assert.False(File.Exists(savePath + ".temp") || File.Exists(savePath));
        }

        [Fact]
        public void BeginSendFileToAnotherUser_ReachesThatUser()
        {
            int port;
            Harness.StartServer(out port);
            // Both clients are logged on before the send, so the receiver is online when the
            // server relays.
            using (PlainClient sender = new PlainClient(port, "sender"))
            using (PlainClient receiver = new PlainClient(port, "receiver"))
            {
                // The destination "receiver" makes the server pass the announcement on unchanged
                // instead of answering it.
                sender.Send(PlainClient.FileRoom.BeginSendFile, new BeginSendFileContract("origin.bin", 3, DateTime.Now, "a comment", "file3"), "receiver");

                IMessage relayed = receiver.Read();
                Assert.Equal(PlainClient.FileRoom.BeginSendFile, relayed.Header.MessageType);
                // The relayed header keeps the original sender's ID, and the comment survives
                // intact in the body.
                Assert.Equal("sender", relayed.Header.UserID);
                Assert.Equal("a comment", PlainClient.Helper.ParseBody<BeginSendFileContract>(relayed).Comment);
            }
        }
    }
}
