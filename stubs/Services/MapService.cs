// Stand-in for the static map image service and the geocoding service that DrainPlan's map background
// asks (request paths, parameters and answer shape as those public web APIs document them); the real
// services can't be had here.
// The map image is drawn plainly from the request: a flat colour per map type with a grid whose spacing
// follows the zoom. Addresses are looked up in addresses.json beside this program.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using StbImageWriteSharp;

static partial class Program
{
    static partial void AddMapRoutes(string[] args)
    {
        routes["/maps/api/staticmap"] = StaticMap;
        routes["/maps/api/geocode/json"] = Geocode;
    }

    /// <summary>center=lat,lon&amp;zoom=Z&amp;size=WxH&amp;maptype=roadmap|satellite|hybrid: a PNG of W x H pixels.</summary>
    static void StaticMap(HttpListenerContext context)
    {
        var query = context.Request.QueryString;
        string[] size = (query["size"] ?? "").Split('x');
        if (query["center"] == null || query["zoom"] == null || size.Length != 2)
        {
            Answer(context, 400, "text/plain", Encoding.UTF8.GetBytes("center, zoom and size are required"));
            return;
        }
        int width = int.Parse(size[0], CultureInfo.InvariantCulture);
        int height = int.Parse(size[1], CultureInfo.InvariantCulture);
        int zoom = int.Parse(query["zoom"], CultureInfo.InvariantCulture);
        byte[] colour = (query["maptype"] ?? "roadmap") switch
        {
            "satellite" => new byte[] { 70, 90, 60 },
            "hybrid" => new byte[] { 90, 100, 70 },
            _ => new byte[] { 236, 233, 226 },
        };
        // One grid line every 2^(zoom - 14) pixels: 16 at zoom 18, 32 at 19, 64 at 20.
        int spacing = Math.Clamp(1 << Math.Clamp(zoom - 14, 0, 10), 2, 1024);
        byte[] pixels = new byte[width * height * 4];
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                int i = (y * width + x) * 4;
                bool line = x % spacing == 0 || y % spacing == 0;
                for (int c = 0; c < 3; c++)
                {
                    pixels[i + c] = line ? (byte)(colour[c] / 2) : colour[c];
                }
                pixels[i + 3] = 255;
            }
        }
        using var stream = new MemoryStream();
        new ImageWriter().WritePng(pixels, width, height, ColorComponents.RedGreenBlueAlpha, stream);
        Console.WriteLine($"staticmap {query["center"]} zoom {zoom} {query["maptype"]} {width}x{height}");
        Send(context, "image/png", stream.ToArray());
    }

    /// <summary>address=…: the coordinates of the first table entry whose address and postcode start the query, or ZERO_RESULTS.</summary>
    static void Geocode(HttpListenerContext context)
    {
        string address = Normalise(context.Request.QueryString["address"]);
        string table = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "addresses.json"));
        var entry = JsonSerializer.Deserialize<List<Dictionary<string, JsonElement>>>(table)
            .FirstOrDefault(e => address.Length > 0 && address.StartsWith(Normalise(e["address"].GetString() + " " + e["postcode"].GetString())));
        object answer = entry == null
            ? new { results = new object[0], status = "ZERO_RESULTS" }
            : new
            {
                results = new[]
                {
                    new
                    {
                        formatted_address = entry["address"].GetString() + ", " + entry["postcode"].GetString() + ", " + entry["country"].GetString(),
                        geometry = new { location = new { lat = entry["lat"].GetDouble(), lng = entry["lng"].GetDouble() } },
                    },
                },
                status = "OK",
            };
        Console.WriteLine($"geocode '{address}' {(entry == null ? "ZERO_RESULTS" : "OK")}");
        Send(context, "application/json", JsonSerializer.SerializeToUtf8Bytes(answer, new JsonSerializerOptions { WriteIndented = true }));
    }

    /// <summary>Answers 200; a caller that has gone away (the program quit mid-download) is let go.</summary>
    static void Send(HttpListenerContext context, string contentType, byte[] body)
    {
        try
        {
            Answer(context, 200, contentType, body);
        }
        catch (HttpListenerException)
        {
            Console.WriteLine("the caller went away");
        }
    }

    static string Normalise(string text) => Regex.Replace(text ?? "", @"\s+", " ").Trim().ToLowerInvariant();
}
