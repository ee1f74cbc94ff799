// Stands in for the Pushwoosh API on this machine: answers createMessage requests on a loopback address.
// Usage: mono Pushwoosh.exe http://127.0.0.1:8090/ <application code> <access token>
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

public static class Program
{
    public static void Main(string[] args)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(args[0]);
        listener.Start();
        Console.WriteLine("Pushwoosh stand-in listening on " + args[0] + "createMessage");
        var json = new JavaScriptSerializer();
        for (var messages = 1; ; )
        {
            // Every request under the prefix is answered as createMessage, whatever its path or
            // HTTP method, while the real Pushwoosh API serves a different request at each path.
            var context = listener.GetContext();
            var body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            var request = (Dictionary<string, object>)json.Deserialize<Dictionary<string, object>>(body)["request"];
            object answer;
            if (!Equals(request["application"], args[1]) || !Equals(request["auth"], args[2]))
            {
                answer = new { status_code = 210, status_message = "Wrong application code or access token", response = (object)null };
            }
            else
            {
                foreach (Dictionary<string, object> notification in (ArrayList)request["notifications"])
                    Console.WriteLine("Push to {0}: {1}: {2}", string.Join(", ", ((ArrayList)notification["users"]).ToArray()),
                        notification["android_header"], notification["content"]);
                answer = new { status_code = 200, status_message = "OK", response = new { Messages = new[] { "MESSAGE-" + messages++ } } };
            }

            var bytes = Encoding.UTF8.GetBytes(json.Serialize(answer));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
