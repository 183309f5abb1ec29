// A plain stand-in for Unity's player loop, simulated time, input, Random and Debug. It is not Unity.
// Engine is the stand-in's own door for the host: Step() runs one frame, Reset() empties everything (for tests).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        internal static long frame;

        // One frame: Start of what has not started, FixedUpdate, the physics step, Update, then what was destroyed goes.
        public static void Step()
        {
            foreach (MonoBehaviour b in Behaviours())
                if (!b.started && b.isActiveAndEnabled)
                {
                    b.started = true;
                    b.Call("Start", null);
                }
            Send("FixedUpdate");
            Physics.Step();
            Send("Update");
            foreach (Object o in toDestroy.ToArray())
            {
                if (o.destroyed) continue;
                if (o is GameObject g) g.transform.Detach();
                else if (o is Component c) c.gameObject.components.Remove(c);
                o.MarkDestroyed();
            }
            toDestroy.Clear();
            Input.down.Clear();
            frame++;
        }

        public static void Reset()
        {
            roots.Clear();
            toDestroy.Clear();
            frame = 0;
            Input.down.Clear();
            Input.mousePosition = new Vector3(0, 0, 0);
            Physics.touching.Clear();
            Networking.NetworkTransport.Reset();
        }

        static void Send(string message)
        {
            foreach (MonoBehaviour b in Behaviours())
                if (b.started) b.Call(message, null);
        }

        // Objects active in the hierarchy, parents before children, in the order they were added.
        internal static List<GameObject> Objects()
        {
            List<GameObject> all = new List<GameObject>();
            foreach (Transform t in roots.ToArray()) Collect(t, all);
            return all;
        }

        static void Collect(Transform t, List<GameObject> all)
        {
            if (!t.gameObject.active || t.destroyed) return;
            all.Add(t.gameObject);
            foreach (Transform c in t.children) Collect(c, all);
        }

        internal static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> all = new List<MonoBehaviour>();
            foreach (GameObject g in Objects())
                foreach (Component c in g.components)
                    if (c is MonoBehaviour b) all.Add(b);
            return all;
        }
    }

    // Simulated: each frame is 0.02 s of game time.
    public static class Time
    {
        public static float deltaTime { get { return 0.02f; } }
        public static float time { get { return (float)(Engine.frame * 0.02); } }
    }

    public enum KeyCode { Alpha1 = 49, Alpha2, Alpha3, Alpha4 }

    // Set by the host; what goes down lasts one frame.
    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        const KeyCode LeftMouseButton = 0;

        public static Vector3 mousePosition { get; set; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && down.Contains(LeftMouseButton); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        public static void PressKey(KeyCode key) { down.Add(key); }
        public static void PressMouseButton() { down.Add(LeftMouseButton); }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        public static float Range(float a, float b) { return a + (b - a) * (float)random.NextDouble(); }

        // max is left out, whichever way round the two are given.
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            return min < max ? random.Next(min, max) : max + 1 + random.Next(min - max);
        }
    }

    public static class Debug
    {
        // There is no renderer: nothing is drawn.
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }
}
