/*
 * Shared test helpers: a loopback HTTP server that gives fixed answers per raw URL, and makers for
 * temporary folders and zip files. The assembly attribute runs all tests one at a time. The tests
 * share site.db, the Setting cache and process-wide values such as AppConfig.Wu and the windir
 * variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A listener on 127.0.0.1 that answers each raw URL with a set status and body, and records the requests.
/// </summary>
internal sealed class LocalServer : IDisposable
{
    private readonly HttpListener listener = new HttpListener();

    private readonly Dictionary<string, Tuple<int, byte[]>> answers = new Dictionary<string, Tuple<int, byte[]>>();

    public readonly List<string> Requests = new List<string>();

    public readonly string Url;

    public LocalServer()
    {
        // Binding port 0 lets the OS pick a free port. The port is read and then released so
        // HttpListener can take it.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        listener.Prefixes.Add(Url + "/");
        listener.Start();
        Task.Run(delegate
        {
            // Requests are served one at a time on a background task. Each raw URL, including its
            // escaped query, is recorded before the reply. An unknown URL gets 404 with an empty
            // body.
            while (listener.IsListening)
            {
                HttpListenerContext context = listener.GetContext();
                Requests.Add(context.Request.RawUrl);
                answers.TryGetValue(context.Request.RawUrl, out Tuple<int, byte[]> answer);
                answer = answer ?? Tuple.Create(404, new byte[0]);
                context.Response.StatusCode = answer.Item1;
                context.Response.ContentLength64 = answer.Item2.Length;
                context.Response.OutputStream.Write(answer.Item2, 0, answer.Item2.Length);
                context.Response.Close();
            }
        });
    }

    public void Answer(string rawUrl, int status, string body) => Answer(rawUrl, status, Encoding.UTF8.GetBytes(body));

    /// <summary>
    /// A later call for the same URL replaces the earlier answer.
    /// </summary>
    public void Answer(string rawUrl, int status, byte[] body) => answers[rawUrl] = Tuple.Create(status, body);

    public void Dispose() => listener.Close();
}

internal static class Temp
{
    public static string NewDir()
    {
        // A GUID in "N" form gives a 32-hex-digit folder name that differs on each call.
        return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
    }

    /// <summary>
    /// Arguments alternate between entry name and text, so ("a.txt", "hi", "b.txt", "yo") makes two
    /// entries. An odd count throws when it reaches the missing text. Each zip is written as p.zip
    /// in a new folder.
    /// </summary>
    public static string Zip(params string[] nameThenText)
    {
        string zip = Path.Combine(NewDir(), "p.zip");
        using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
        {
            for (int i = 0; i < nameThenText.Length; i += 2)
            {
                using (StreamWriter writer = new StreamWriter(archive.CreateEntry(nameThenText[i]).Open()))
                {
                    writer.Write(nameThenText[i + 1]);
                }
            }
        }
        return zip;
    }
}
