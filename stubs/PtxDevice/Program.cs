// Stand-in for the PT-LAN50 pan/tilt head (a device, not rebuilt): a console program that answers
// the PTX protocol as Lanviza_Com frames it, over TCP on 127.0.0.1 only, one connection at a time.
// It keeps the head's state in memory for the run and computes every answer from it.
// Usage: dotnet run --project stubs/PtxDevice [port]   (default 53250, the first port Connection() tries)
using System.Net;
using System.Net.Sockets;

int port = args.Length > 0 ? int.Parse(args[0]) : 53250;
var head = new PtxDevice.Head(port);
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"PT-LAN50 stand-in listening on 127.0.0.1:{port}");

while (true)
{
    using TcpClient client = listener.AcceptTcpClient();
    Console.WriteLine($"connected: {client.Client.RemoteEndPoint}");
    try
    {
        PtxDevice.Link.Serve(client.GetStream(), head);
    }
    catch (IOException)
    {
    }
    Console.WriteLine("disconnected");
}
