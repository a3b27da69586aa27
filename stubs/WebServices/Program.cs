// Stand-ins for the web services that the programs talk to and that cannot be had here: one
// HttpListener on the prefix given as the first argument (for example http://127.0.0.1:8089/),
// one file per service, each answering under its own path. Further arguments are name=value
// settings that the services read.
namespace WebServices
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Xml.Linq;

    public class Reply
    {
        public int Status = 200;
        public string ContentType = "text/xml; charset=utf-8";
        public string Body;
    }

    static class Program
    {
        public static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

        public static readonly Dictionary<string, string> Settings = new Dictionary<string, string>();

        static void Main(string[] args)
        {
            foreach (string setting in args.Skip(1))
                Settings[setting.Substring(0, setting.IndexOf('='))] = setting.Substring(setting.IndexOf('=') + 1);
            var services = new Dictionary<string, Func<string, Reply>>
            {
                { "/adis", Adis.Handle },
                { "/isir", Isir.Handle },
                { "/insurer", Insurer.Handle },
                { "/cssz/submission", Cssz.Submission },
                { "/cssz/poll", Cssz.Poll },
                { "/eet", Eet.Handle },
            };
            var listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("Listening on " + args[0]);
            while (true)
            {
                var context = listener.GetContext();
                Reply reply;
                try
                {
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    Func<string, Reply> service;
                    reply = services.TryGetValue(context.Request.Url.AbsolutePath.TrimEnd('/'), out service)
                        ? service(body)
                        : new Reply { Status = 404, ContentType = "text/plain", Body = "No service here" };
                }
                catch (Exception e)
                {
                    reply = Fault(e.Message);
                }
                Console.WriteLine(context.Request.Url.AbsolutePath + " " + reply.Status);
                byte[] bytes = Encoding.UTF8.GetBytes(reply.Body);
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = reply.ContentType;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>A SOAP 1.1 envelope around the given body content.</summary>
        public static string Envelope(object content)
        {
            return new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soapenv", Soap),
                new XElement(Soap + "Body", content))).ToString();
        }

        public static Reply Fault(string message)
        {
            return new Reply
            {
                Status = 500,
                Body = Envelope(new XElement(Soap + "Fault", new XElement("faultcode", "soapenv:Client"), new XElement("faultstring", message)))
            };
        }

        /// <summary>The lines of a data file beside the exe, split at ';', without comments.</summary>
        public static IEnumerable<string[]> Records(string fileName)
        {
            foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName)))
                if (line.Trim().Length > 0 && !line.StartsWith("#"))
                    yield return line.Split(';');
        }
    }
}
