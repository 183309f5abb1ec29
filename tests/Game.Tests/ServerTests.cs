// The server's jobs, through the server scene that examples/Play builds, with plain sockets as the clients.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

/// <summary>
/// Runs the server scene on a free local port per test and talks to it through Wire sockets, each
/// of which waits for its first Player Connect. Tests send client messages, step frames through
/// Loop, and check the replies, the roster entries parsed by Entry, and server fields such as spawn
/// points and energy areas. Dispose closes every socket and resets the engine, so no scene outlives
/// its test.
/// </summary>
public class ServerTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own port, which StartServer reuses when it rebuilds the scene.
    /// </summary>
    readonly int port = Wire.FreePort();
    readonly Server server;
    /// <summary>
    /// Every socket opened by Join, closed in Dispose before the engine is reset.
    /// </summary>
    readonly List<Wire> wires = new List<Wire>();

    public ServerTests()
    {
        server = StartServer();
    }

    // A fresh server scene on this test's port, started by one frame.
    Server StartServer()
    {
        Engine.Reset();
        Server s = Scenes.ServerScene().GetComponent<Server>();
        // Assigned before Engine.Step, so the server listens on this port from its first frame.
        s.port = port;
        Engine.Step();
        return s;
    }

    public void Dispose()
    {
        foreach (Wire w in wires) w.Dispose();
        Engine.Reset();
    }

    Wire Join()
    {
        Wire w = new Wire(new TcpClient("127.0.0.1", port));
        wires.Add(w);
        // The first message is awaited here, so Seen[0] is always this client's Player Connect
        // roster.
        Assert.NotNull(w.WaitFor("Player Connect|"));
        return w;
    }

    /// <summary>
    /// Parses with the invariant culture, because the server's numbers use a dot whatever the
    /// locale.
    /// </summary>
    static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    // The roster entry of player id in a Player Connect message, split on '%'.
    static string[] Entry(string playerConnect, int id)
    {
        // Skips the header and the receiver's id; field 1 of an entry is the player id. Returns
        // null when no entry has that id, which Leave relies on.
        return playerConnect.Split('|').Skip(2).Select(e => e.Split('%')).FirstOrDefault(e => e[1] == id.ToString());
    }

    [Fact]
    public void StartAndSeat()
    {
        Join();
        string m = Join().Seen[0];
        Assert.StartsWith("Player Connect|2|", m);
        string[] e = Entry(m, 2);
        // The second seat sits at radius 150 and 20 degrees, about 140.95 in x and 51.30 in z,
        // facing 340.
        double a = 20 * Math.PI / 180;
        Assert.Equal("unknow", e[0]);
        Assert.Equal(150 * Math.Cos(a), F(e[2]), 2);
        Assert.Equal(150 * Math.Sin(a), F(e[3]), 2);
        Assert.Equal(340, F(e[4]), 2);
        // Fields 5 to 9 hold max blood, blood, skin, score and the alive flag, as the tests below
        // show.
        Assert.Equal(new[] { "100", "100", "000000", "0", "True" }, e.Skip(5));
        Assert.NotNull(Entry(m, 1));
    }

    [Fact]
    public void JoinByName()
    {
        Wire a = Join(), b = Join();
        a.Send("Client Connect|Bob");
        Assert.NotNull(a.WaitFor("Other Player Connect|Bob%1%"));
        Assert.NotNull(b.WaitFor("Other Player Connect|Bob%1%"));
        // The name from Client Connect is broadcast to every client and kept in later rosters.
        Assert.Equal("Bob", Entry(Join().Seen[0], 1)[0]);
    }

    [Fact]
    public void Leave()
    {
        Wire a = Join(), b = Join();
        b.Dispose();
        // Closing the socket removes the player from the roster.
        Assert.NotNull(a.WaitFor("Player Disconnect|2"));
        Assert.Null(Entry(Join().Seen[0], 2));
    }

    [Fact]
    public void DeathAndRespawn()
    {
        Wire a = Join(), b = Join();
        a.Send("Client Disconnect");
        Assert.NotNull(b.WaitFor("Player Dead|1"));
        // Client Disconnect only marks the player dead in field 9; ReSpawn is then broadcast.
        Assert.Equal("False", Entry(Join().Seen[0], 1)[9]);
        a.Send("Player ReSpawn");
        Assert.NotNull(b.WaitFor("Player ReSpawn|1"));
    }

    [Fact]
    public void Movement()
    {
        Wire a = Join();
        a.Send("Player Position Rotation|12.5%-40%90");
        // The report comes back inside a Players Position Rotation batch as id%x%z%rotation.
        Assert.NotNull(a.WaitFor(m => m.StartsWith("Players Position Rotation|") && m.Contains("|1%12.5%-40%90")));
    }

    [Fact]
    public void MovementUnderACommaLocale()
    {
        CultureInfo before = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            // Rebuilds the server while the de-DE culture is active and reruns Movement, which
            // still expects 12.5 with a dot.
            StartServer();
            Movement();
        }
        finally { CultureInfo.CurrentCulture = before; }
    }

    [Fact]
    public void HealthScoreMaxBloodAndLearntSkills()
    {
        Wire a = Join(), b = Join();
        Relays(b, a, "Player Attack|2|30", "Player Chenge Health|2|70", "Player Heal|55", "Player Chenge Health|2|55",
            "Player Score|5", "Player Chenge Score|2|5", "Change Max Blood|140", "Player Chenge MaxBlood|2|140",
            "Learn Skill|1|2", "Player Change Skin|2|200000|", "Learn Skill|3|3", "Player Change Skin|2|203000|");
        // Learn Skill sets digit slot - 1 of the skin to the choice: 1|2 gives 200000, then 3|3
        // gives 203000.
        Assert.Equal(new[] { "140", "55", "203000", "5" }, Entry(Join().Seen[0], 2).Skip(5).Take(4));
    }

    [Fact]
    public void SkillRelays()
    {
        Wire a = Join(), b = Join();
        // Hook, smoke and stealth gain the sender's id 2, while bleed and slow pass their argument
        // on unchanged.
        Relays(b, a, "Skill Hook|1%2%30", "Player Skill Hook|2|1%2%30", "Skill Smoke|3%4", "Player Skill Smoke|2|3%4",
            "Skill Bleed|1%2", "Player Skill Bleed|1%2", "Skill Slow|1", "Player Skill Slow|1",
            "Skill Stealth", "Player Skill Stealth|2", "Stop Stealth", "Player Stop Stealth|2");
    }

    // Each message sent by one player, and what the other then gets.
    static void Relays(Wire from, Wire to, params string[] pairs)
    {
        for (int i = 0; i < pairs.Length; i += 2)
        {
            from.Send(pairs[i]);
            // WaitFor skips any other message until it finds the exact expected reply.
            Assert.Equal(pairs[i + 1], to.WaitFor(m => m == pairs[i + 1]));
        }
    }

    static IEnumerable<string[]> Nodes(IEnumerable<string> messages)
    {
        // Flattens every Instantiate Energy message into id, x and z arrays.
        return messages.Where(m => m.StartsWith("Instantiate Energy|")).SelectMany(m => m.Split('|').Skip(1)).Select(n => n.Split('%'));
    }

    [Fact]
    public void Energy()
    {
        Wire a = Join();
        Assert.True(Loop.Until(() => server.redEnergyNodesArea[0].energyNodes.Count == 1, 100));
        Vector3[] centres = { server.rEnergySpawnPoint[0], server.bEnergySpawnPoint[0], server.yEnergySpawnPoint[0] };
        Assert.NotNull(a.WaitFor("Instantiate Energy|r-"));
        // ToDictionary throws on a second node of the same kind, so only one of each has arrived
        // at this point, in the order n, o, g, p, r, b, y, u.
        Dictionary<char, string[]> first = Nodes(a.Seen).ToDictionary(n => n[0][0]);
        Assert.Equal("nogprbyu", string.Concat(first.Keys));
        // Four rectangles as xmin, zmin, xmax, zmax, for kinds n, o, g and p in turn.
        float[] area = { -300, -300, 300, 300, 400, -100, 600, 100, -600, -100, -400, 100, -100, 400, 100, 600 };
        for (int i = 0; i < 4; i++)
        {
            string[] n = first["nogp"[i]];
            Assert.InRange(F(n[1]), area[4 * i], area[4 * i + 2]);
            Assert.InRange(F(n[2]), area[4 * i + 1], area[4 * i + 3]);
        }
        Assert.InRange(F(first['u'][2]), -600, -400);
        for (int i = 0; i < 3; i++)
            Assert.InRange(Vector3.Distance(new Vector3(F(first["rby"[i]][1]), 0, F(first["rby"[i]][2])), centres[i]), 0, 304);

        Loop.Frames(700);
        List<string[]> all = Nodes(a.Drain()).ToList();
        Assert.Equal(10, all.Count(n => n[0][0] == 'u'));
        // After 700 frames there are exactly 10 u nodes and 13 to 15 n nodes.
        Assert.InRange(all.Count(n => n[0][0] == 'n'), 13, 15);

        string gone = first['n'][0];
        a.Send("Energy Destroy|" + gone);
        Assert.NotNull(a.WaitFor("Energy Destroy|" + gone));
        Wire c = Join();
        c.Drain();
        List<string> sent = c.Seen.Where(m => m.StartsWith("Instantiate Energy|")).ToList();
        Assert.All(sent, m => Assert.InRange(m.Split('|').Length - 1, 1, 10));
        List<string> ids = Nodes(sent).Select(n => n[0]).ToList();
        Assert.DoesNotContain(gone, ids);
        // A new joiner gets every node except the destroyed one, at most ten to a message.
        Assert.Empty(all.Select(n => n[0]).Where(id => id != gone).Except(ids));
    }

    [Fact]
    public void RedBlueAndYellowTurn()
    {
        Wire a = Join();
        Vector3 r0 = server.rEnergySpawnPoint[0];
        Loop.Frames(51);
        Vector3 r1 = server.rEnergySpawnPoint[0], b = server.bEnergySpawnPoint[0], y = server.yEnergySpawnPoint[0];
        float turned = Vector3.Angle(r0, r1) / 0.2f;
        // The red spawn point turns in 0.2-degree steps, 8 to 10 of them in 51 frames.
        Assert.InRange(turned, 7.99f, 10.01f);
        Assert.Equal(Math.Round(turned), turned, 1);
        // The sign of this cross term fixes the direction of the turn.
        Assert.True(r0.x * r1.z - r0.z * r1.x > 0);
        Assert.Equal(120, Vector3.Angle(r1, b), 1);
        Assert.Equal(120, Vector3.Angle(r1, y), 1);
        Assert.Equal(r1, server.rbyEnergySpawnPoints[0].transform.position);

        Loop.Frames(3500);
        a.Drain();
        HashSet<string> reds = new HashSet<string>(Nodes(a.Seen).Select(n => n[0]).Where(id => id[0] == 'r'));
        string dropped = a.Seen.Where(m => m.StartsWith("Energy Destroy|r-")).SelectMany(m => m.Split('|').Skip(1)).FirstOrDefault();
        Assert.Contains(dropped, reds);
        // Over time a red node is dropped, sent as Energy Destroy and taken out of the red area
        // list.
        Assert.DoesNotContain(server.redEnergyNodesArea[0].energyNodes, n => n.nodeID == dropped);
    }

    [Fact]
    public void DayAndNight()
    {
        Wire a = Join();
        Loop.Frames(4200);
        List<int> times = a.Drain().Where(m => m.StartsWith("Game Time|")).Select(m => int.Parse(m.Substring(10))).ToList();
        Assert.Equal(1, times[0]);
        // Game Time starts at 1 and rises by one each tick, wrapping at 80 to 0.
        for (int i = 1; i < times.Count; i++) Assert.Equal((times[i - 1] + 1) % 80, times[i]);
        Assert.Contains(0, times);
    }

    [Fact]
    public void UnknownMessageIsPrintedAndChangesNothing()
    {
        Wire a = Join();
        string before = string.Join("|", Entry(Join().Seen[0], 1));
        TextWriter stdout = Console.Out;
        StringWriter printed = new StringWriter();
        Console.SetOut(printed);
        try
        {
            a.Send("Nonsense|x");
            Assert.True(Loop.Until(() => printed.ToString().Contains("Invalid message : Nonsense|x")));
        }
        finally { Console.SetOut(stdout); }
        // The roster entry is the same before and after the unknown message.
        Assert.Equal(before, string.Join("|", Entry(Join().Seen[0], 1)));
    }

    [Fact]
    public void RosterGoesFiveToAMessage()
    {
        for (int i = 0; i < 5; i++) Join();
        Wire sixth = Join();
        sixth.Drain();
        List<string> rosters = sixth.Seen.Where(m => m.StartsWith("Player Connect|6|")).ToList();
        // Six entries go out in two messages: header plus five makes seven parts, then header plus
        // one makes three.
        Assert.Equal(new[] { 7, 3 }, rosters.Select(m => m.Split('|').Length));
    }

    [Fact]
    public void EnergyDestroyOfAnUnknownKindIsDropped()
    {
        Wire a = Join();
        a.Send("Energy Destroy|x-0-1-abc");
        a.Send("Energy Destroy|n-0-1-abc");
        // An Energy Destroy carrying any id is longer than the 15-character prefix. Since x was
        // sent first, its echo would have arrived before the n echo if it had been relayed.
        Assert.NotNull(a.WaitFor(m => m.StartsWith("Energy Destroy|") && m.Length > 15));
        Assert.DoesNotContain("Energy Destroy|x-0-1-abc", a.Seen);
        Assert.Contains("Energy Destroy|n-0-1-abc", a.Seen);
    }
}
