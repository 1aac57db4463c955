using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;

/// <summary>
/// Client of the headset's local service on loopback: each ProtoClass goes out as one JSON line, and a
/// reader thread hands each reply line to ProtoManager.
/// </summary>
public class ConnectToServer
{
    private static readonly ConnectToServer instance = new ConnectToServer();

    /// <summary>
    /// the service's port on this machine
    /// </summary>
    public static int Port = 9000;

    private TcpClient client;

    private int clientPort;

    private StreamWriter writer;

    private readonly object sendLock = new object();

    public static ConnectToServer GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// Connects first when not connected to Port; with no service listening the message is logged and
    /// dropped, and the next message tries again.
    /// </summary>
    public void SendMessage(ProtoClass proto)
    {
        lock (sendLock)
        {
            try
            {
                if (client == null || clientPort != Port)
                {
                    Connect();
                }
                writer.WriteLine(JsonConvert.SerializeObject(proto));
            }
            catch (Exception e) when (e is IOException || e is SocketException)
            {
                PiLog.i(this, "can't reach the service, " + proto.message + " dropped: " + e.Message);
                Close();
            }
        }
    }

    private void Connect()
    {
        Close();
        client = new TcpClient();
        clientPort = Port;
        client.Connect(IPAddress.Loopback, Port);
        writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
        TcpClient current = client;
        new Thread(() => Read(current)) { IsBackground = true }.Start();
    }

    private void Close()
    {
        client?.Close();
        client = null;
    }

    /// <summary>
    /// reader thread of one connection, until it ends
    /// </summary>
    private void Read(TcpClient current)
    {
        try
        {
            StreamReader reader = new StreamReader(current.GetStream());
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                ProtoManager.Instance.Receive(JsonConvert.DeserializeObject<ProtoClass>(line));
            }
        }
        catch (Exception e)
        {
            PiLog.i(this, "connection ended: " + e.Message);
        }
        lock (sendLock)
        {
            if (client == current)
            {
                Close();
            }
        }
    }
}
