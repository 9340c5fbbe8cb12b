// Stand-in for the events server that Installer.Tools' EventManager posts usage events to, which
// can't be reached here. It listens on 127.0.0.1 at the port given on its command line, prints the
// path and body of each POST, and answers with a small JSON body built from what it received.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace EventsServer
{
    internal class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: EventsServer.exe PORT");
                return 2;
            }

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:" + port + "/");

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + body);

                Dictionary<string, object> answer = new Dictionary<string, object> { ["path"] = context.Request.Url.AbsolutePath };
                try
                {
                    Dictionary<string, object> received = serializer.Deserialize<Dictionary<string, object>>(body);
                    answer["status"] = "received";
                    answer["EventName"] = received != null && received.TryGetValue("EventName", out object eventName) ? eventName : null;
                    answer["fields"] = received?.Count ?? 0;
                    context.Response.StatusCode = 200;
                }
                catch (Exception e)
                {
                    answer["status"] = "invalid JSON: " + e.Message;
                    context.Response.StatusCode = 400;
                }

                byte[] response = Encoding.UTF8.GetBytes(serializer.Serialize(answer));
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = response.Length;
                context.Response.OutputStream.Write(response, 0, response.Length);
                context.Response.Close();
            }
        }
    }
}
