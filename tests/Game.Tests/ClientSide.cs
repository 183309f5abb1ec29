// The client scene that examples/Play builds, with a TcpListener in the test as the server's end of the wire.
using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public abstract class ClientSide : IDisposable
{
    /// <summary>
    /// Port 0 lets the system pick a free port; the client reads it back below.
    /// </summary>
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    protected readonly Client client;
    protected Wire server;
    protected GameObject bob, ann;

    protected ClientSide()
    {
        Engine.Reset();
        listener.Start();
        client = Scenes.ClientScene().GetComponent<Client>();
        client.port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // 400, 300 is the screen centre, where the tests expect no steering.
        Host.Apply("mouse 400 300");
    }

    public void Dispose()
    {
        // Null when the test never joined.
        server?.Dispose();
        listener.Stop();
        Engine.Reset();
    }

    // Joins as Bob (id 1) at (bx, bz) facing +z, with Ann (id 2) at (ax, az) facing ar, as the server would seat them.
    protected void Join(int bx = 0, int bz = 0, int ax = 0, int az = 50, int ar = 0, string annSkills = "000000")
    {
        Host.Apply("connect Bob");
        server = new Wire(listener.AcceptTcpClient());
        // Bob is seated as "unknow" until his name comes back. Each player reads
        // name%id%x%z%rotation and then the rest; Ann's six skill digits sit where Bob has 000000.
        server.Send("Player Connect|1|unknow%1%" + bx + "%" + bz + "%0%100%100%000000%0%True|Ann%2%" + ax + "%" + az + "%" + ar + "%100%100%" + annSkills + "%0%True");
        Assert.NotNull(server.WaitFor("Client Connect|Bob"));
        server.Send("Other Player Connect|Bob%1%" + bx + "%" + bz + "%0%100%100%000000%0%True");
        Assert.True(Loop.Until(() => GameObject.Find("1|Bob") != null));
        Loop.Frames(1);
        bob = GameObject.Find("1|Bob");
        ann = GameObject.Find("2|Ann");
    }

    // Sends a message as the server, and steps until it has taken effect.
    protected void Tell(string message, Func<bool> effect)
    {
        server.Send(message);
        Assert.True(Loop.Until(effect), message);
    }

    protected static Transform Part(GameObject player, string path) { return player.transform.Find(path); }

    protected static bool Shown(GameObject player, string path) { return Part(player, path).gameObject.activeSelf; }

    protected static float BarWidth(GameObject player) { return Part(player, "Health/Background/Foreground").GetComponent<RectTransform>().sizeDelta.x; }

    protected static Color BarColor(GameObject player) { return Part(player, "Health/Background/Foreground").GetComponent<UnityEngine.UI.Image>().color; }
}
