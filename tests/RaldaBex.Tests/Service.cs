using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using Xunit;

// The tests share one running service, its platform and its connection list: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RaldaBex.Tests
{
    /// <summary>Calls the service that ./run starts, as a client would: HTTP GET and SOAP 1.1.</summary>
    static class Service
    {
        public const string Mobile = "13912345678";
        public static readonly XNamespace Ns = "http://tempuri.org/";
        static readonly HttpClient Http = Client(IPAddress.Loopback);

        /// <summary>An HTTP client whose requests leave from the given local address.</summary>
        public static HttpClient Client(IPAddress from)
        {
            var handler = new SocketsHttpHandler
            {
                ConnectCallback = async (context, token) =>
                {
                    var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    socket.Bind(new IPEndPoint(from, 0));
                    await socket.ConnectAsync(context.DnsEndPoint, token);
                    return new NetworkStream(socket, true);
                }
            };
            return new HttpClient(handler) { BaseAddress = new Uri("http://127.0.0.1:8080/"), Timeout = TimeSpan.FromSeconds(60) };
        }

        /// <summary>HTTP GET of a web method with name/value pairs; the result's element.</summary>
        public static XElement Get(string service, string method, params string[] args)
        {
            var query = string.Join("&", Enumerable.Range(0, args.Length / 2)
                .Select(i => args[2 * i] + "=" + Uri.EscapeDataString(args[2 * i + 1])));
            return XElement.Parse(Http.GetStringAsync(service + "/" + method + "?" + query).Result);
        }

        public static string Text(string service, string method, params string[] args) => Get(service, method, args).Value;

        public static string[] Strings(string service, string method, params string[] args) => Items(Get(service, method, args));

        public static string[] Items(XElement array) => array.Elements(Ns + "string").Select(e => e.Value).ToArray();

        /// <summary>A SOAP 1.1 call with name/value pairs (a null value is left out); the response element.</summary>
        public static XElement Soap(string service, string method, params string[] args)
        {
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            var call = new XElement(Ns + method, Enumerable.Range(0, args.Length / 2)
                .Where(i => args[2 * i + 1] != null).Select(i => new XElement(Ns + args[2 * i], args[2 * i + 1])));
            var request = new HttpRequestMessage(HttpMethod.Post, service)
            {
                Content = new StringContent(new XElement(soap + "Envelope", new XElement(soap + "Body", call)).ToString(),
                    Encoding.UTF8, "text/xml")
            };
            request.Headers.Add("SOAPAction", "\"http://tempuri.org/" + method + "\"");
            var answer = Http.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
            return XElement.Parse(answer).Element(soap + "Body").Elements().First();
        }

        public static string Part(this XElement response, string name) => response.Element(Ns + name).Value;

        public static string[] Parts(this XElement response, string name) => Items(response.Element(Ns + name));

        /// <summary>Feeds an uplink to the platform stand-in as a phone's reply would arrive.</summary>
        public static void Feed(string kind, string account, string from, string text)
        {
            using var client = new TcpClient("127.0.0.1", 8018);
            using var stream = client.GetStream();
            var line = Encoding.UTF8.GetBytes($"{kind} {account} {from} 1065701 {text}\n");
            stream.Write(line);
            Assert.Equal("OK", new StreamReader(stream).ReadLine());
        }

        /// <summary>Today's run log of the service.</summary>
        public static string Log()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "run")))
                dir = dir.Parent;
            return File.ReadAllText(Path.Combine(dir.FullName, "var", "log", DateTime.Now.ToString("yyyy-MM-dd") + ".log"));
        }
    }
}
