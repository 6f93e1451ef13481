/*
 * Holds the party roster and exchanges it with a remote service. Police keeps one JsonParty.
 * updatePartyList replaces it with members parsed from network data, and requestASP serialises it
 * to JSON, posts it to the ServerUrl setting, reads the reply as a JsonParty and passes it to the
 * overlay window. The reply replaces the stored party, so the window shows the scores returned by
 * the server, not the zeros set at parsing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Net;
using System.Xml.Serialization;
using System.Timers;

using Machina;
using Machina.FFXIV;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LogsPolice
{
    public class PartyMember
    {
        public string name { get; set; }
        public ushort server { get; set; }
        /// <summary>
        /// Zero for members built from message data; a nonzero value can only come from
        /// deserialising the server's reply.
        /// </summary>
        public float score { get; set; }

        public PartyMember(string _name, ushort _server)
        {
            this.name = _name;
            this.server = _server;
            this.score = 0;
        }

        public override string ToString()
        {
            return string.Format("");
        }
    }

    public class JsonParty
    {
        /// <summary>
        /// The field name becomes the JSON property name, so the request body has the form
        /// {"party":[...]} with one object per member.
        /// </summary>
        public List<PartyMember> party;
        public JsonParty(List<PartyMember> new_party)
        {
            this.party = new_party;
        }
   }



    public class Police
    {
        private static JsonParty jparty = null;

        /// <summary>
        /// Clears the shared static field, so constructing any Police discards the stored party.
        /// </summary>
        public Police()
        {
            jparty = null;
        }
        
        public static void updatePartyList(List<PartyMember> new_party)
        {
            jparty = new JsonParty(new_party);
        }

        public static void requestASP()
        {
            //HttpPost args
            string jparty_str = JsonConvert.SerializeObject(jparty);
            byte[] data = Encoding.UTF8.GetBytes(jparty_str);//把字符串编码为UTF-8的字节流
            //HttpPost URL
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(Properties.Settings.Default.ServerUrl);
            httpWebRequest.Method = "POST";
            // ContentLength has to be set before GetRequestStream is called; setting it afterwards
            // throws.
            httpWebRequest.ContentLength = data.Length;//发送上下文的长度
            Stream stream = httpWebRequest.GetRequestStream();//获取需要向请求数据流中写入的对象
            {
                stream.Write(data, 0, data.Length);//将utf-8编码后数据流写入到请求数据流中
                stream.Close();
            }

            string json_str = "";
            // GetResponse blocks until the server answers and throws a WebException for an error
            // status; that exception is not caught here and propagates to the caller.
            var webResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            Stream getstream = webResponse.GetResponseStream();//获取具有响应数据的流 
            using (StreamReader sr = new StreamReader(getstream, Encoding.UTF8))
            {
                json_str = sr.ReadToEnd();
                Utility.TraceUtility.WriteLine("已收到cnlogs数据。", (int)ConsoleColor.Magenta, false);

                try
                {
                    // The parsed reply replaces the stored party. Dispatcher.Invoke runs
                    // refreshParty on the window's UI thread and waits for it, because this code
                    // runs on another thread. A parse error or an error during the refresh is
                    // caught below and only traced.
                    jparty = JsonConvert.DeserializeObject<JsonParty>(json_str);
                    PoliceWindow.Default.Dispatcher.Invoke(new Action(() =>
                    {
                        PoliceWindow.Default.refreshParty(jparty);
                    }));
                }
                catch (Exception ex)
                {
                    Utility.TraceUtility.WriteLine(ex.Message, (int)ConsoleColor.Magenta, false);
                }
            }
        }
    }
}
