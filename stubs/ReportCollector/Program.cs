// Stand-in for the report collector: accepts POSTs on the port it is given (any host name, so a
// run reaches it as the uploader's proxy through http_proxy), prints each body and answers 200.
using System;
using System.IO;
using System.Net;

internal static class Program
{
    private static void Main(string[] args)
    {
        var port = args.Length > 0 ? args[0] : "8089";
        var listener = new HttpListener();
        listener.Prefixes.Add("http://*:" + port + "/");
        listener.Start();
        Console.WriteLine("report collector listening on port " + port);
        while (true)
        {
            var context = listener.GetContext();
            if (context.Request.HttpMethod == "POST")
            {
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    Console.WriteLine("POST " + context.Request.Url + ": " + reader.ReadToEnd());
                }
                context.Response.StatusCode = 200;
            }
            else
            {
                context.Response.StatusCode = 405;
            }
            context.Response.Close();
        }
    }
}
