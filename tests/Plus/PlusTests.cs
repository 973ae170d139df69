/*
 * Runs xUnit checks on the stream message layer. One test pins the exact header bytes, and others
 * send bodies through a full serialize and re-parse cycle to check what the helper rebuilds.
 * Further tests compare server message-type rooms against the client engine's rooms by reflection,
 * time the blocking pickup of responses, and drive the file receiver through complete, cancelled
 * and declined-resume transfers inside throwaway temp directories.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using ESFramework.Core;
using ESFramework.Core.Messages;
using ESFramework.Engine.ContractStyle.Stream;
using ESPlus.Application.Basic;
using ESPlus.Application.CustomizeInfo;
using ESPlus.Core;
using ESPlus.FileTransceiver;
using RapidEngineDemo.Core;
using Xunit;

namespace Tests.Plus
{
    /// <summary>
    /// A plain class without [Serializable], carried as a body to check a null string, an empty and
    /// a non-ASCII list entry, an enum and a DateTime across a round trip.
    /// </summary>
    public class SampleServerContract
    {
        public string Name { get; set; }
        public List<string> Items { get; set; }
        public LogonResult Result { get; set; }
        public DateTime Time { get; set; }
    }

    /// <summary>
    /// The OnDeserialized callback sets the static Built flag, so a test can tell whether any
    /// deserializer ever built this type. Nothing resets the flag, so every test relies on no
    /// earlier test having deserialized one.
    /// </summary>
    [Serializable]
    public class DeserializationTracer
    {
        public static bool Built;
        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialized(System.Runtime.Serialization.StreamingContext context) { Built = true; }
    }

    /// <summary>
    /// Re-listing IResumedFileManager remaps the interface, so calls through the interface reach
    /// this Remove instead of the base one hidden by new. It deletes the temp file only when
    /// deleteTempFile is true.
    /// </summary>
    internal class DeletingResumedFileManager : EmptyResumedFileManager, IResumedFileManager
    {
        public new void Remove(ResumedFileItem resumedFileItem, bool deleteTempFile) { if (deleteTempFile) File.Delete(resumedFileItem.TempFilePath); }
    }

    public class PlusTests
    {
        [Fact]
        public void Header_WritesTheWireFormatBytesAndParsesThemBack()
        {
            // Constructor order, as the parse assertions show, is user ID, message type, body
            // length, destination ID, message ID.
            byte[] bytes = new StreamMessageHeader("ab", 116, 5, "", 7).ToStream();

            // Offsets 0–1 hold two 0x5E bytes, 2–5 the type 116, 6–9 the message ID 7 and 10–13
            // the body length 5, each little-endian. The 64 bytes from offset 14 hold the IDs, and
            // with "ab" and an empty destination everything past 'a','b' stays zero.
            byte[] expected = new byte[78];
            byte[] start = { 0x5E, 0x5E, 116, 0, 0, 0, 7, 0, 0, 0, 5, 0, 0, 0, (byte)'a', (byte)'b' };
            Buffer.BlockCopy(start, 0, expected, 0, start.Length);
            Assert.Equal(expected, bytes);

            IStreamMessageHeader header = new StreamPlusContractHelper().ParseMessageHeader(bytes, 0);
            Assert.Equal(new object[] { "ab", "", 116, 7, 5 }, new object[] { header.UserID, header.DestUserID, header.MessageType, header.MessageID, header.MessageBodyLength });
            // A 33-character user ID does not fit its header field, so ToStream must throw.
            Assert.Throws<ArgumentException>(() => new StreamMessageHeader(new string('x', 33), 1, 0, "", 1).ToStream());
        }

        [Fact]
        public void ContractHelper_PropertyContractRoundTripsWithNullString()
        {
            StreamPlusContractHelper helper = new StreamPlusContractHelper();
            // Name is null to prove it comes back as null and not as an empty string.
            SampleServerContract sent = new SampleServerContract { Name = null, Items = new List<string> { "a", "", "中文" }, Result = LogonResult.HadLoggedOn, Time = new DateTime(2020, 1, 2) };

            // Reparse sends the message through its byte form, so ParseBody reads real wire bytes
            // and not the original object.
            SampleServerContract got = helper.ParseBody<SampleServerContract>(Reparse(helper, helper.CreateMessage("u1", 201, sent, "u2")));

            Assert.Null(got.Name);
            Assert.Equal(sent.Items, got.Items);
            Assert.Equal(sent.Result, got.Result);
            Assert.Equal(sent.Time, got.Time);
        }

        [Fact]
        public void ContractHelper_BaseSerializeContractGoesThroughItsBinaryForm()
        {
            StreamPlusContractHelper helper = new StreamPlusContractHelper();
            TextChatContract sent = new TextChatContract("hello");

            TextChatContract got = helper.ParseBody<TextChatContract>(Reparse(helper, helper.CreateMessage("u1", 201, sent, "u2")));

            Assert.Equal("hello", got.Text);
            // TimeSended is set when the contract is constructed, so an equal value shows it
            // travelled in the body.
            Assert.Equal(sent.TimeSended, got.TimeSended);
        }

        [Fact]
        public void ContractHelper_BodyOfAnotherTypeIsNotBuiltForAContract()
        {
            StreamPlusContractHelper helper = new StreamPlusContractHelper();
            // The body is a valid serialized object of an unrelated type.
            byte[] body = ESBasic.Helpers.SerializeHelper.SerializeObject(new DeserializationTracer());

            // The helper must refuse the foreign body with null, and Built staying false shows the
            // tracer was never deserialized along the way.
            Assert.Null(helper.ParseBody<TextChatContract>(new StreamMessage(new StreamMessageHeader("u1", 201, body.Length, "u2", 0), body, 0, null)));
            Assert.False(DeserializationTracer.Built);
        }

        /// <summary>
        /// Serializes the whole message and parses the header from offset 0. It then builds a
        /// message whose body starts at HeaderLength inside that same buffer.
        /// </summary>
        private static IMessage Reparse(StreamPlusContractHelper helper, IMessage msg)
        {
            byte[] bytes = msg.ToStream();
            IStreamMessageHeader header = helper.ParseMessageHeader(bytes, 0);
            return new StreamMessage(header, bytes, StreamMessageHeader.HeaderLength, null);
        }

        [Fact]
        public void Rooms_HoldTheClientEnginesKeys()
        {
            // Basic keys run 101–116 and customize-info keys 201–206.
            AssertSameKeys(new BasicMessageTypeRoom(), new ESFramework.SL.Application.Basic.BasicMessageTypeRoom(), 101, 116);
            AssertSameKeys(new CustomizeInfoMessageTypeRoom(), new ESFramework.SL.Application.CustomizeInfo.CustomizeInfoMessageTypeRoom(), 201, 206);
        }

        /// <summary>
        /// The client room comes from another namespace and is handled only by reflection. Each int
        /// property except StartKey must have a same-named property on the server room with the
        /// same value; if the property is missing, GetProperty gives null and the test throws.
        /// </summary>
        private static void AssertSameKeys(BaseMessageTypeRoom room, object clientRoom, int first, int last)
        {
            room.Initialize();
            clientRoom.GetType().GetMethod("Initialize").Invoke(clientRoom, null);
            List<int> keys = new List<int>();
            foreach (PropertyInfo property in clientRoom.GetType().GetProperties())
            {
                if (property.PropertyType == typeof(int) && property.Name != "StartKey")
                {
                    Assert.Equal(property.GetValue(clientRoom, null), room.GetType().GetProperty(property.Name).GetValue(room, null));
                    keys.Add((int)property.GetValue(clientRoom, null));
                }
            }
            // Sorting gives the lowest and highest named keys, which must equal first and last.
            keys.Sort();
            Assert.Equal(first, keys[0]);
            Assert.Equal(last, keys[keys.Count - 1]);
            // The room's range reaches one below the lowest named key; for 101–116 it contains 100
            // and 116 but not 99 or 117.
            Assert.True(room.Contains(first - 1) && room.Contains(last));
            Assert.False(room.Contains(first - 2) || room.Contains(last + 1));
        }

        [Fact]
        public void ResponseManager_PushedResponseIsPickedUpAndAMissingOneEndsAfterTimeout()
        {
            ResponseManager manager = new ResponseManager(5, 1);
            StreamPlusContractHelper helper = new StreamPlusContractHelper();
            // The response carries type 204 and the value 9 that the pickup and pop calls look it
            // up by.
            IMessage response = helper.CreateMessage<BinaryInformationContract>("u", 204, null, "_0", 9);
            new System.Threading.Thread(() => { System.Threading.Thread.Sleep(200); manager.PushResponse(response); }).Start();

            // Pickup blocks through the pusher thread's 200 ms sleep and returns the pushed
            // instance.
            Assert.Same(response, manager.PickupResponse(204, 9));
            // Pickup leaves the response stored and Pop removes it, so the next Pickup finds
            // nothing.
            Assert.Same(response, manager.PopResponse(204, 9));
            DateTime start = DateTime.Now;
            Assert.Null(manager.PickupResponse(204, 9));
            // With these constructor arguments, a missing response must give null after 0.9 to 5
            // seconds.
            Assert.InRange((DateTime.Now - start).TotalSeconds, 0.9, 5);
        }

        [Fact]
        public void FileReceiverManager_PackagesInOrderGiveTheFileAndACancelledFileLeavesNone()
        {
            // A fresh directory per run lets the GetFiles check see only files this test made.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            FileReceiverManager manager = new FileReceiverManager();
            List<string> completed = new List<string>();
            manager.FileTransCompleted += f => completed.Add(f.FileID);
            byte[] content = Encoding.UTF8.GetBytes("first part, second part, last part");

            TransmittingFileInfo info = new TransmittingFileInfo("f1", "a.txt", DateTime.Now, "_0", "u1", content.Length, false);
            info.LocalSaveFilePath = Path.Combine(dir, "a.txt");
            manager.ReadyToAcceptFile(info, null, false);
            // The 34-byte content arrives as slices of 12, 12 and 10 bytes, and only the last
            // carries the final flag.
            manager.HandleFilePackage("u1", new FilePackage("f1", Slice(content, 0, 12), false));
            manager.HandleFilePackage("u1", new FilePackage("f1", Slice(content, 12, 12), false));
            manager.HandleFilePackage("u1", new FilePackage("f1", Slice(content, 24, content.Length - 24), true));
            Assert.Equal(content, File.ReadAllBytes(info.LocalSaveFilePath));
            Assert.Equal(new[] { "f1" }, completed);

            // It declares 100 bytes but gets only 12 before the cancel, so the file is left half
            // received.
            TransmittingFileInfo cancelled = new TransmittingFileInfo("f2", "b.txt", DateTime.Now, "_0", "u1", 100, false);
            cancelled.LocalSaveFilePath = Path.Combine(dir, "b.txt");
            manager.ReadyToAcceptFile(cancelled, null, false);
            manager.HandleFilePackage("u1", new FilePackage("f2", Slice(content, 0, 12), false));
            manager.CancelFileReceiving("f2", FileTransDisrupttedType.DestCancel);
            Assert.False(File.Exists(cancelled.LocalSaveFilePath));
            // Only a.txt is left, so the cancel removed b.txt and any partial file it had.
            Assert.Equal(new[] { "a.txt" }, Array.ConvertAll(Directory.GetFiles(dir), Path.GetFileName));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void FileReceiverManager_DeclinedResumeReceivesTheFileFromTheStart()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            FileReceiverManager manager = new FileReceiverManager();
            // This manager's Remove really deletes the old temp file, so leftovers show up in the
            // directory check.
            manager.ResumedFileManager = new DeletingResumedFileManager();
            byte[] content = Encoding.UTF8.GetBytes("the whole file, sent again");
            string oldTemp = Path.Combine(dir, "old.txt.temp");
            File.WriteAllBytes(oldTemp, Encoding.UTF8.GetBytes("the wh"));
            // The resumed item points at a 6-byte old temp file with an offset of 6.
            ResumedFileItem resumed = new ResumedFileItem("u1", "c.txt", content.Length, DateTime.Now, oldTemp, Path.Combine(dir, "old.txt"), 6);

            TransmittingFileInfo info = new TransmittingFileInfo("f3", "c.txt", DateTime.Now, "_0", "u1", content.Length, false);
            info.LocalSaveFilePath = Path.Combine(dir, "c.txt");
            manager.ReadyToAcceptFile(info, resumed, false);
            // One final package holds the whole content, so the result only matches if writing
            // started at byte zero.
            manager.HandleFilePackage("u1", new FilePackage("f3", content, true));
            Assert.Equal(content, File.ReadAllBytes(info.LocalSaveFilePath));
            // Only c.txt remains, which shows the old temp file was removed and old.txt never
            // appeared.
            Assert.Equal(new[] { "c.txt" }, Array.ConvertAll(Directory.GetFiles(dir), Path.GetFileName));
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Copies count bytes from offset into a new array. Buffer.BlockCopy throws if that range
        /// runs past data.
        /// </summary>
        private static byte[] Slice(byte[] data, int offset, int count)
        {
            byte[] part = new byte[count];
            Buffer.BlockCopy(data, offset, part, 0, count);
            return part;
        }
    }
}
