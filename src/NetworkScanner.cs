/*
 * Receives game messages from a Machina network monitor, parses the fixed 32-byte header of each
 * and writes a trace line for those that pass the type filters. Initialize fills the description
 * table that ProcessPacket reads, then starts the monitor, whose received and sent callbacks both
 * go through ProcessPacket. For a message of type 0xA1, up to eight member records are read,
 * stored through Police and posted to the server before the trace line is written. Deinitialize
 * stops the monitor if one was created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Xml.Serialization;
using System.Timers;

using Machina;
using Machina.FFXIV;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LogsPolice
{
    public class NetworkScanner
    {
        /// <summary>
        /// Created by Initialize and null until then, which is why Deinitialize checks it before
        /// stopping.
        /// </summary>
        public static Machina.FFXIV.FFXIVNetworkMonitor monitor = null;
        /// <summary>
        /// ProcessPacket reads this table with no null check, so it has to be filled before the
        /// first message arrives.
        /// </summary>
        public static Dictionary<UInt16, string> MessageTypeDescriptions;

        public static void OnMessageReceived(string connection, long epoch, byte[] message)
        {
            // The try stops a short or malformed message from throwing out of the monitor's
            // callback; the exception is traced instead.
            try
            { 
                // The local clock time is passed on; the epoch argument from the monitor is not
                // used.
                ProcessPacket(message, System.DateTime.Now);
            }
            catch (System.Exception ex)
            {
                Utility.TraceUtility.WriteLine(string.Format("packet receive error:{0} {1} {2}", ex.StackTrace, ex.Source, ex.Message), (int)ConsoleColor.Magenta, false);
            }

        }

        public static void OnMessageSent(string connection, long epoch, byte[] message)
        {
            try
            {
                // Sent messages go through the same parser, and isSent only adds a ">>" prefix to
                // the trace line.
                ProcessPacket(message, System.DateTime.Now, true);
            }
            catch (System.Exception ex)
            {
                Utility.TraceUtility.WriteLine(string.Format("packet send error:{0} {1} {2}", ex.StackTrace, ex.Source, ex.Message), (int)ConsoleColor.Magenta, false);
            }
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits followed by a space, adds an extra space
        /// after the eighth byte of a row and a newline after every sixteenth. For example, 17
        /// bytes give one full row plus a second row holding one byte, and an empty array gives an
        /// empty string.
        /// </summary>
        public static String getByteStr(byte[] message)
        {
            string str = "";
            int count = 0;
            foreach (var b in message)
            {
                str += b.ToString("X2") + " ";
                count++;
                if (count == 8)   str += " ";
                if (count == 16) { count = 0; str += "\n"; }
             }
            return str;
        }

        public static void InitMessageTypeDescriptions()
        {
            // A fresh dictionary is built on each call, so running Initialize again resets the
            // table to exactly these entries.
            NetworkScanner.MessageTypeDescriptions = new Dictionary<ushort, string>();
            MessageTypeDescriptions.Clear();
            // The indexer is used instead of Add, so assigning a key a second time overwrites its
            // label instead of throwing.
            MessageTypeDescriptions[0x6C] = "小队聊天信息";
            MessageTypeDescriptions[0x65] = "发送>>10秒心跳信号";
            MessageTypeDescriptions[0x6F] = "发送>>回复任务申请";
            MessageTypeDescriptions[0x71] = "发送>>任务申请";
            MessageTypeDescriptions[0x87] = "发送>>招募搜索";
            MessageTypeDescriptions[0x88] = "发送>>招募详情";
            MessageTypeDescriptions[0x8a] = "获取招募列表";
            MessageTypeDescriptions[0x8b] = "获取招募详情";
            MessageTypeDescriptions[0x9c] = "获取招募结束";
            MessageTypeDescriptions[0xa2] = "招募-错误提示";
            MessageTypeDescriptions[0xd2] = "发送>>招募榜";
            MessageTypeDescriptions[0xd3] = "发送>>聊天信息";
            MessageTypeDescriptions[0x134] = "发送>>角色动作";
            MessageTypeDescriptions[0x137] = "发送>>角色技能";
            MessageTypeDescriptions[0x142] = "DotHot";
            MessageTypeDescriptions[0x143] = "10秒心跳信号";
            MessageTypeDescriptions[0x145] = "召唤兽3秒心跳";
            MessageTypeDescriptions[0x14c] = "技能使用";
            MessageTypeDescriptions[0x14f] = "AOE技能-0x14f";
            MessageTypeDescriptions[0x150] = "AOE技能-0x150";
            MessageTypeDescriptions[0x151] = "AOE技能-0x151";
            MessageTypeDescriptions[0x152] = "AOE技能-0x152";
            MessageTypeDescriptions[0x141] = "角色状态HPMPTP+Buff";
            MessageTypeDescriptions[0x149] = "角色状态HPMPTP+Buff2?";
            MessageTypeDescriptions[0x144] = "动画";
            MessageTypeDescriptions[0x170] = "角色位置改变";
            MessageTypeDescriptions[0x174] = "StartsCasting";
            MessageTypeDescriptions[0x177] = "目标信息改变";
            MessageTypeDescriptions[0x17a] = "发送角色位置改变";
            MessageTypeDescriptions[0x17b] = "Hot";
            MessageTypeDescriptions[0x17e] = "buff改变";
            MessageTypeDescriptions[0x180] = "读条相关";
            MessageTypeDescriptions[0x136] = "发送场地标点";
            MessageTypeDescriptions[0x25d] = "场地标点";
            MessageTypeDescriptions[0x290] = "职业战斗资源栏变化";
            MessageTypeDescriptions[0x292] = "职业能量槽变化";
            MessageTypeDescriptions[0x81] = "发送>>加入小队";
            MessageTypeDescriptions[0x89] = "发送>>退出小队";
            MessageTypeDescriptions[0xdb] = "发送>>退出小队2";
            MessageTypeDescriptions[0x110] = "进退队信号1";
            MessageTypeDescriptions[0x107] = "进退队信号2";
            MessageTypeDescriptions[0x183] = "角色位置改变";
            MessageTypeDescriptions[0x184] = "角色信息改变网络信号";
            MessageTypeDescriptions[0x85] = "加入小队数据1";
            MessageTypeDescriptions[0x86] = "加入小队失败数据1";
            MessageTypeDescriptions[0x8d] = "退出小队信号1";
            MessageTypeDescriptions[0xfd] = "退出小队数据1";
            MessageTypeDescriptions[0xa1] = "加入小队数据2";
            MessageTypeDescriptions[0xcf] = "招募刷新信号";
            MessageTypeDescriptions[0xb3] = "加入4人小队信号";

        }

        // Processing Packets
        public static void ProcessPacket(byte[] message, DateTime packetDate, bool isSent = false)
        {
            // Anything shorter than 32 bytes cannot hold the header read below and is dropped
            // without a trace.
            if (message.Length < 32)
                return;

            FFXIVMessageHeader msgHeader;
            // BitConverter reads in the machine's byte order, which is little-endian on x86 and
            // x64; the message type is the 16-bit field at offset 18.
            msgHeader.MessageLength = BitConverter.ToUInt32(message, 0);
            msgHeader.ActorID = BitConverter.ToUInt32(message, 4);
            msgHeader.LoginUserID = BitConverter.ToUInt32(message, 8);
            msgHeader.Unknown1 = BitConverter.ToUInt32(message, 12);
            msgHeader.Unknown2 = BitConverter.ToUInt16(message, 16);
            msgHeader.MessageType = BitConverter.ToUInt16(message, 18);
            msgHeader.Unknown3 = BitConverter.ToUInt32(message, 20);
            msgHeader.Seconds = BitConverter.ToUInt32(message, 24);
            msgHeader.Unknown4 = BitConverter.ToUInt32(message, 28);

            // Types in this list are dropped before the allow list is consulted.
            uint[] packets_to_skip = {  //这些是一定会跳过的包
                                 0x183, 0x142, 0x143, 0x144, 0x65, 0x145, 0x190, 0x17d //移动, hot, 10秒心跳, 召唤兽3秒
            };

            // With the two entries here, only types 0xA1 and 0x8A get past the check below, and
            // every other type returns early.
            uint[] packets_allow_only = {//当这个列表不为空时，只允许接受列表里的信号
               0xa1  ,0x8a
            };

            //这些是开发比较需要看到而又没有完成翻译的
            uint[] packets_verbose = {



            };

            if (packets_to_skip.Contains(msgHeader.MessageType))
                return;
            else if(packets_allow_only.Length != 0 && (!packets_allow_only.Contains(msgHeader.MessageType)))
                return;


            string output;

            if(msgHeader.MessageType == 0x142)
                return;
            if (msgHeader.MessageType == 0x174)
                return;

            if(msgHeader.MessageType == 0xa1)
            {
                // Each member takes a 64-byte slot starting at offset 64: a marker byte at +0, a
                // 16-bit value stored as the server at +2, and a 32-byte name at +8. For slot 2
                // these are offsets 192, 194 and 200.
                List<PartyMember> new_party = new List<PartyMember>();
                for(int i = 0;i<8;i++)
                {
                    UInt16 id = System.BitConverter.ToUInt16(message, 66 + 64 * i);
                    // A zero marker ends the list, so slots after the first empty one are never
                    // read, and at most eight members are taken.
                    if (message[64 + 64 * i] == 0x00) 
                        break;
                    string name = System.Text.Encoding.UTF8.GetString(message, 72 + 64 * i, 32);
                    // The name field is padded with NUL bytes; splitting on '\0' keeps only the
                    // text before the first one.
                    name = name.Split('\0')[0];
                    new_party.Add(new PartyMember(name, id));
                    Utility.TraceUtility.WriteLine(string.Format("小队 ID:{0} 服务器:{1}", name, id.ToString()), (int)ConsoleColor.Magenta, false);
                }
                // The new list replaces Police's stored party, then requestASP posts it
                // synchronously on the thread that delivered the message, so the network round
                // trip finishes before this message's trace line is written.
                Police.updatePartyList(new_party);
                Police.requestASP();
            }

            // Known types get their label from the table; unknown types show only the type and the
            // header's length field.
            if (NetworkScanner.MessageTypeDescriptions.ContainsKey(msgHeader.MessageType))
                output = string.Format("[{0:X000}] {1} Len:{2}",
                                       msgHeader.MessageType,
                                       NetworkScanner.MessageTypeDescriptions[msgHeader.MessageType],
                                       msgHeader.MessageLength);
            else
                output = string.Format("[{0:X000}] Len:{1}",
                                       msgHeader.MessageType,
                                       msgHeader.MessageLength);


            if (isSent)
                output = ">>" + output;

            // Only types listed in packets_verbose get a hex dump appended, and that list is empty
            // here.
            if (packets_verbose.Contains(msgHeader.MessageType))
            {
                output += "\n"+getByteStr(message);
            }

            Utility.TraceUtility.WriteLine(output, (int)ConsoleColor.Magenta, false);
        }


        /// <summary>
        /// The table is filled before the monitor is created, so no callback can reach
        /// ProcessPacket while it is still null.
        /// </summary>
        public static void Initialize()
        {
            InitMessageTypeDescriptions();
            NetworkScanner.monitor = new FFXIVNetworkMonitor();
            NetworkScanner.monitor.MessageReceived = (string connection, long epoch, byte[] message) =>
            {
                OnMessageReceived(connection, epoch, message);
            };
            NetworkScanner.monitor.MessageSent = (string connection, long epoch, byte[] message) =>
            {
                OnMessageSent(connection, epoch, message);
            };
            NetworkScanner.monitor.Start();
        }

        public static void Deinitialize()
        {

            // Handles Deinitialize being called before Initialize, when monitor is still null.
            if(monitor != null)
                monitor.Stop();
        }

    }


}
