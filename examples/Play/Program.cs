// The start: `server` or `client`. It builds the scene that Unity would load and runs the frame loop, paced to real time;
// the client's typed lines are its mouse, keys and buttons.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string mode = args.Length > 0 ? args[0] : "";
        if (mode == "server")
        {
            Scenes.ServerScene();
            Run(() => true);
        }
        else if (mode == "client")
        {
            Scenes.ClientScene();
            ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
            bool ended = false;
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Enqueue(line);
                ended = true;
            }) { IsBackground = true }.Start();
            Run(() =>
            {
                if (ended && lines.IsEmpty) return false;
                string line;
                while (lines.TryDequeue(out line)) Host.Apply(line);
                return true;
            });
        }
        else
        {
            Console.Error.WriteLine("usage: Play server | client");
            return 2;
        }
        return 0;
    }

    // One frame every 0.02 s of real time, while frameStart says so.
    static void Run(Func<bool> frameStart)
    {
        Stopwatch clock = Stopwatch.StartNew();
        for (long frame = 1; frameStart(); frame++)
        {
            Engine.Step();
            long wait = frame * 20 - clock.ElapsedMilliseconds;
            if (wait > 0) Thread.Sleep((int)wait);
        }
    }
}
