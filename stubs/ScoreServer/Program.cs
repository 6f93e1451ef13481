// Stand-in for the scoring service that LogsPolice posts its party to, which can't be had here.
// It takes {"party":[{"name":...,"server":...,"score":0.0},...]}, fills in each member's score
// from scores.txt beside it (name, server id and score, tab separated; a member not in it keeps
// its score), answers in the same shape, and writes each request to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ScoreServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:5000/api/asp/";
            Dictionary<string, float> scores = new Dictionary<string, float>();
            foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scores.txt")))
            {
                string[] fields = line.Split('\t');
                if (fields.Length == 3)
                    scores[fields[0] + "\t" + fields[1]] = float.Parse(fields[2], CultureInfo.InvariantCulture);
            }

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Listening on " + prefix);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                Console.WriteLine("{0} {1} {2}", context.Request.HttpMethod, context.Request.Url, body);

                JObject jparty = JObject.Parse(body);
                foreach (JObject member in jparty["party"])
                {
                    float score;
                    if (scores.TryGetValue((string)member["name"] + "\t" + (int)member["server"], out score))
                        member["score"] = score;
                }
                byte[] reply = Encoding.UTF8.GetBytes(jparty.ToString(Formatting.None));
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = reply.Length;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }
    }
}
