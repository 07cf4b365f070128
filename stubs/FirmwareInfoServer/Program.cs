// Stand-in for the firmware-info server: answers FirmwareFileInfoList?model=M with the file M.json of a folder
// (FirmwareListInfo JSON), and 404 where there is none. Usage: FirmwareInfoServer.exe http://127.0.0.1:8089/ FOLDER
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

public static class FirmwareInfoServer
{
    static void Main(string[] args)
    {
        Start(args[0], args[1]);
        Console.WriteLine("Serving " + args[1] + " at " + args[0]);
        Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(string prefix, string folder)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                string path = Path.Combine(folder, Path.GetFileName(context.Request.QueryString["model"] ?? string.Empty) + ".json");
                byte[] body = Encoding.UTF8.GetBytes(File.Exists(path) ? File.ReadAllText(path) : string.Empty);
                context.Response.StatusCode = File.Exists(path) ? 200 : 404;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }) { IsBackground = true }.Start();
        return listener;
    }
}
