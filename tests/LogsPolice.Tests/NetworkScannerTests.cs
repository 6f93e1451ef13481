/*
 * Drives NetworkScanner's receive and send handlers with hand-built messages and compares what
 * they print. Log swaps Console.Out for a StringWriter around one call. Packet builds a zeroed
 * message with its length and type set, and PutMember fills party records in it.
 */
using System;
using System.IO;
using System.Text;
using LogsPolice;
using Xunit;

// The log is read from the console, which all tests share.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LogsPolice.Tests
{
    public class NetworkScannerTests
    {
        static string Log(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally, so an action that throws can't leave later tests writing
                // into a dead writer.
                Console.SetOut(console);
            }
            return log.ToString();
        }

        static byte[] Packet(ushort type, int length)
        {
            byte[] message = new byte[length];
            BitConverter.GetBytes((uint)length).CopyTo(message, 0);
            // Offset 18 is MessageType in the header: four uints (16 bytes) plus the ushort before
            // it.
            BitConverter.GetBytes(type).CopyTo(message, 18);
            return message;
        }

        static void PutMember(byte[] message, int i, string name, ushort server)
        {
            // Records are 64 bytes from offset 64, with a nonzero first byte, the server at +2 and
            // the name at +8; member 3 starts at 256, its server at 258 and its name at 264.
            message[64 + 64 * i] = 1;
            BitConverter.GetBytes(server).CopyTo(message, 66 + 64 * i);
            Encoding.UTF8.GetBytes(name).CopyTo(message, 72 + 64 * i);
        }

        [Fact]
        public void PartyListLogsEachMemberUpToTheFirstEmptyRecord()
        {
            byte[] message = Packet(0xa1, 584);
            PutMember(message, 0, "Alice", 1042);
            PutMember(message, 1, "ボブ", 7);
            // Record 2 is left zeroed, so the listing stops there and Hidden is never printed.
            PutMember(message, 3, "Hidden", 9);

            string log = Log(() => NetworkScanner.OnMessageReceived("conn", 0, message));

            Assert.Contains("小队 ID:Alice 服务器:1042" + Environment.NewLine, log);
            Assert.Contains("小队 ID:ボブ 服务器:7" + Environment.NewLine, log);
            Assert.DoesNotContain("Hidden", log);
        }

        [Fact]
        public void OnlyAllowedTypesOfFullHeadersAreLoggedWithTheirDescription()
        {
            // The logged line carries the type's description, so the table is built first.
            NetworkScanner.InitMessageTypeDescriptions();

            // 31 bytes is one short of the 32-byte header, so nothing is logged; the next two
            // lines are full-length but of types that aren't logged.
            Assert.Equal("", Log(() => NetworkScanner.OnMessageReceived("conn", 0, Packet(0x8a, 31))));
            Assert.Equal("", Log(() => NetworkScanner.OnMessageReceived("conn", 0, Packet(0x143, 40))));
            Assert.Equal("", Log(() => NetworkScanner.OnMessageReceived("conn", 0, Packet(0x6C, 40))));
            Assert.Equal("[8A] 获取招募列表 Len:40" + Environment.NewLine,
                Log(() => NetworkScanner.OnMessageReceived("conn", 0, Packet(0x8a, 40))));
            // Sent messages get the same line with a ">>" prefix.
            Assert.Equal(">>[8A] 获取招募列表 Len:40" + Environment.NewLine,
                Log(() => NetworkScanner.OnMessageSent("conn", 0, Packet(0x8a, 40))));
        }

        [Fact]
        public void ByteStrSpacesEachEighthByteAndBreaksAfterSixteen()
        {
            byte[] bytes = new byte[20];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = (byte)i;

            // Each byte is followed by a space, the eighth by two, and the sixteenth by "\n", so
            // bytes 16 to 19 start a second row.
            Assert.Equal("00 01 02 03 04 05 06 07  08 09 0A 0B 0C 0D 0E 0F \n10 11 12 13 ",
                NetworkScanner.getByteStr(bytes));
        }

        [Fact]
        public void InitializeJoinsTheMonitorAndBuildsTheDescriptions()
        {
            // Cleared so the test shows that Initialize builds the descriptions itself.
            NetworkScanner.MessageTypeDescriptions = null;
            NetworkScanner.Initialize();

            // Invoking the monitor's delegate directly shows that Initialize attached the receive
            // handler to it.
            string log = Log(() => NetworkScanner.monitor.MessageReceived("conn", 0, Packet(0x8a, 48)));
            NetworkScanner.Deinitialize();

            Assert.Equal("[8A] 获取招募列表 Len:48" + Environment.NewLine, log);
        }
    }
}
