// Stand-in for the web services that DrainPlan calls (the version service and the map image and geocoding
// services), which can't be had here. Listens on 127.0.0.1 only.
// Usage: dotnet run --project stubs/Services -- <port> [releases folder]
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

static partial class Program
{
    /// <summary>Handlers by request path; each one writes the whole answer.</summary>
    static readonly Dictionary<string, Action<HttpListenerContext>> routes = new Dictionary<string, Action<HttpListenerContext>>();

    static partial void AddVersionRoutes(string[] args);
    static partial void AddMapRoutes(string[] args);

    static void Main(string[] args)
    {
        AddVersionRoutes(args);
        AddMapRoutes(args);
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
        listener.Start();
        Console.WriteLine($"Listening on http://127.0.0.1:{args[0]}/");
        while (true)
        {
            var context = listener.GetContext();
            try
            {
                if (routes.TryGetValue(context.Request.Url.AbsolutePath, out var handle)) handle(context);
                else Answer(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Answer(context, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
            }
        }
    }

    static void Answer(HttpListenerContext context, int status, string contentType, byte[] body)
    {
        context.Response.StatusCode = status;
        context.Response.ContentType = contentType;
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }
}
