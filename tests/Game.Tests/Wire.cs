// The other end of the wire (a plain socket speaking the stand-in's frames of UTF-16 text) and the bounded frame loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Tests share the static Engine, Console and current culture, so the assembly runs them one at a
/// time.
/// </summary>
public sealed class Wire : IDisposable
{
    readonly TcpClient tcp;
    /// <summary>
    /// The read thread enqueues while the test thread dequeues. Only the test thread touches Seen.
    /// </summary>
    readonly ConcurrentQueue<string> inbox = new ConcurrentQueue<string>();
    public readonly List<string> Seen = new List<string>();

    public Wire(TcpClient tcp)
    {
        this.tcp = tcp;
        // Runs in the background so a blocked read never keeps the test process alive.
        new Thread(Read) { IsBackground = true }.Start();
    }

    public static int FreePort()
    {
        // Port 0 lets the system pick a free port. The listener stops so the server can bind it.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    public void Send(string message)
    {
        // A frame is a 4-byte length in machine byte order, then UTF-16 little-endian bytes. The
        // length counts bytes, so "Hi" gives 4.
        byte[] b = Encoding.Unicode.GetBytes(message);
        tcp.GetStream().Write(BitConverter.GetBytes(b.Length));
        tcp.GetStream().Write(b);
    }

    // Steps frames until a message that has come since the last call matches; bounded by frames and wall time.
    public string WaitFor(Func<string, bool> match, int frames = 300)
    {
        string found = null;
        Loop.Until(() =>
        {
            string m;
            // Stops at the first match so later messages stay queued for the next call.
            while (found == null && inbox.TryDequeue(out m))
            {
                Seen.Add(m);
                if (match(m)) found = m;
            }
            return found != null;
        }, frames);
        return found;
    }

    public string WaitFor(string prefix, int frames = 300) { return WaitFor(m => m.StartsWith(prefix), frames); }

    // Every message that has come so far, after a few frames of a millisecond each.
    public List<string> Drain(int frames = 5)
    {
        Loop.Until(() => false, frames);
        // With 0 frames, Until makes one check, and that check moves the whole inbox into Seen.
        WaitFor(m => false, 0);
        return Seen;
    }

    void Read()
    {
        try
        {
            NetworkStream s = tcp.GetStream();
            byte[] length = new byte[4];
            while (true)
            {
                // Throws once the peer closes, and the catch then ends the thread.
                s.ReadExactly(length);
                byte[] data = new byte[BitConverter.ToInt32(length)];
                s.ReadExactly(data);
                inbox.Enqueue(Encoding.Unicode.GetString(data));
            }
        }
        catch (Exception) { }
    }

    public void Dispose() { tcp.Close(); }
}

public static class Loop
{
    // Steps until done, waiting up to a millisecond a frame for the wire; at most `frames` frames and five seconds.
    public static bool Until(Func<bool> done, int frames = 300)
    {
        Stopwatch clock = Stopwatch.StartNew();
        for (int i = 0; i < frames && clock.ElapsedMilliseconds < 5000; i++)
        {
            if (done()) return true;
            Engine.Step();
            // Returns as soon as done holds, or after a millisecond, giving the read thread time.
            SpinWait.SpinUntil(done, 1);
        }
        return done();
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++) Engine.Step();
    }
}
