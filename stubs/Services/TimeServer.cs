// Stands in for the game's time server and the page Network fetches: HTTP on 127.0.0.1; "?index=get_time" answers the Unix seconds, any other path 200 "OK".
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class TimeServer
{
    private readonly TcpListener listener;

    public TimeServer()
    {
        listener = new TcpListener(IPAddress.Loopback, 0);
    }

    // What get_time answers; a test may set another clock (e.g. tomorrow).
    public Func<DateTimeOffset> Clock { get; set; } = () => DateTimeOffset.UtcNow;

    public string Url => "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;

    public void Start()
    {
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Stop() => listener.Stop();

    private void Serve()
    {
        try
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(_ => Answer(client));
            }
        }
        catch (SocketException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
    }

    private void Answer(TcpClient client)
    {
        using (client)
        {
            NetworkStream stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.ASCII);
            // Only the request line is parsed and the headers are read and dropped, so any method
            // or body gets the same reply.
            string[] request = (reader.ReadLine() ?? "").Split(' ');
            while (!string.IsNullOrEmpty(reader.ReadLine()))
            {
            }

            string target = request.Length > 1 ? request[1] : "/";
            int query = target.IndexOf('?');
            bool getTime = query >= 0 && target.Substring(query + 1).Split('&').Contains("index=get_time");
            byte[] body = Encoding.ASCII.GetBytes(getTime ? Clock().ToUnixTimeSeconds().ToString() : "OK");
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
        }
    }
}
