// Stand-in for the API server, which can't be had here. It accepts the HTTP Basic credentials
// given at start, answers a GET with 200 and prints the fields of each POST from APICaller.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace ApiServer
{
    internal class Program
    {
        // Usage: ApiServer <address, e.g. http://127.0.0.1:5080/> <login> <key>
        private static void Main(string[] args)
        {
            string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(args[1] + ":" + args[2]));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("Listening on " + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerRequest request = context.Request;
                if (request.Headers["Authorization"] != expected)
                {
                    Console.WriteLine(request.HttpMethod + " refused: wrong credentials");
                    context.Response.StatusCode = 401;
                }
                else if (request.HttpMethod == "POST")
                {
                    string body;
                    using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                    var fields = HttpUtility.ParseQueryString(body);
                    // Line breaks of the content are shown as \r and \n, so a measure stays on one line.
                    string content = (fields["FileContent"] ?? "").Replace("\r", "\\r").Replace("\n", "\\n");
                    Console.WriteLine("ImportId: " + fields["ImportId"] + ", Lot: " + fields["Lot"]
                                      + ", Machine: " + fields["Machine"] + ", FileContent: " + content);
                    context.Response.StatusCode = 200;
                }
                else
                {
                    Console.WriteLine(request.HttpMethod + " accepted");
                    context.Response.StatusCode = 200;
                }
                context.Response.Close();
            }
        }
    }
}
