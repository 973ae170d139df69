/*
 * Checks the contract serializer's binary wire format against hand-written bytes and against its
 * own parser. One test pins down the exact header bytes and parses them back, one pins the body
 * layout of a two-field contract, and one round-trips a mixed contract through a destined body
 * message.
 */
using System;
using System.Collections.Generic;
using ContractSerialization;
using ESFramework.SL;
using ESFramework.SL.Application.Basic;
using ESFramework.SL.Application.CustomizeInfo;
using Messaging;
using Xunit;

namespace Tests.ClientEngine
{
    /// <summary>
    /// Holds a null string, a list with an empty and a non-ASCII item, an enum and a byte array
    /// with 0 and 255, so a single round trip covers each of these kinds of value.
    /// </summary>
    public class SampleContract
    {
        public string Name { get; set; }
        public List<string> Items { get; set; }
        public LogonResult Result { get; set; }
        public byte[] Data { get; set; }
    }

    public class WireFormatTests
    {
        [Fact]
        public void HeaderWritesTheWireFormatBytesAndReadsThemBack()
        {
            byte[] buffer = new byte[78];
            // The header is written into a buffer exactly as large as the expected one, so any
            // byte written past "ab" would make the comparison fail.
            new StreamMessageHeader("ab", 116, 5, "", 7).ToStream(buffer, 0);

            byte[] expected = new byte[78];
            // Read against the parsed result below: after the two leading bytes come the message
            // type 116, the message ID 7 and the body length 5 as little-endian 32-bit ints, then
            // the bytes of the user ID "ab"; every later byte must stay zero.
            byte[] start = { 0x5E, 0x5E, 116, 0, 0, 0, 7, 0, 0, 0, 5, 0, 0, 0, (byte)'a', (byte)'b' };
            Buffer.BlockCopy(start, 0, expected, 0, start.Length);
            Assert.Equal(expected, buffer);

            StreamMessageHeader header = new ContractSerializer().ParseHeader(buffer, 0);
            Assert.Equal(new object[] { "ab", "", 116, 7, 5 }, new object[] { header.UserID, header.DestUserID, header.MessageType, header.MessageID, header.MessageBodyLength });
        }

        [Fact]
        public void BodyIsWrittenInOrdinalPropertyOrder()
        {
            NetworkMessage msg = new ContractSerializer().CreateBodyMessage("u", 201, new BinaryInformationContract(7, new byte[] { 1, 2 }));
            // Content (length 2, bytes) comes before InformationType.
            Assert.Equal(new byte[] { 2, 0, 0, 0, 1, 2, 7, 0, 0, 0 }, msg.GetBody());
            // The body length in the header must count what was written: 4 length bytes plus 2
            // content bytes plus 4 for the type, 10 in all.
            Assert.Equal(10, msg.GetHeader().MessageBodyLength);
        }

        [Fact]
        public void ContractComesBackEqual()
        {
            ContractSerializer serializer = new ContractSerializer();
            SampleContract sent = new SampleContract { Name = null, Items = new List<string> { "x", "", "中文" }, Result = LogonResult.HadLoggedOn, Data = new byte[] { 9, 0, 255 } };
            NetworkMessage msg = serializer.CreateDestinedBodyMessage("u", 201, sent, "v");

            // The null Name must come back as null rather than an empty string, and the empty list
            // item must stay empty rather than vanish.
            SampleContract got = serializer.ReadBody<SampleContract>(msg);

            Assert.Null(got.Name);
            Assert.Equal(sent.Items, got.Items);
            Assert.Equal(LogonResult.HadLoggedOn, got.Result);
            Assert.Equal(sent.Data, got.Data);
        }
    }
}
