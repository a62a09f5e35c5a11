// Stand-in for the Unity player, not the real thing: boots ShapeForge on the engine stand-in and runs
// its frames until Application.Quit, reading keyboard and mouse commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;
using UnityEngine.StandIn;

static class Program
{
    static int Main()
    {
        var lines = new ConcurrentQueue<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Enqueue(line);
        }) { IsBackground = true }.Start();

        // The scene is empty, so loading it is nothing; AfterSceneLoad methods run after it.
        Engine.Boot(typeof(LandeVel.App.AppBootstrap).Assembly);

        var clock = Stopwatch.StartNew();
        double frameStart = 0;
        int waitFrames = 0;
        while (!Engine.QuitRequested)
        {
            if (waitFrames > 0) waitFrames--;
            else
                while (waitFrames == 0 && lines.TryDequeue(out var line)) waitFrames = Apply(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries));

            double now = clock.Elapsed.TotalSeconds;
            Engine.Step((float)(now - frameStart));
            frameStart = now;

            // Frames are paced only by targetFrameRate, and vSyncCount is never read. In a Unity
            // desktop player, a nonzero vSyncCount overrides targetFrameRate. With the default of
            // -1 this loop runs as fast as it can, where Unity's default vSyncCount of 1 would tie
            // frames to the display.
            if (Application.targetFrameRate > 0)
            {
                double rest = frameStart + 1.0 / Application.targetFrameRate - clock.Elapsed.TotalSeconds;
                if (rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
            }
        }
        return Engine.ExitCode;
    }

    /// <summary>Applies one command for the next frame; returns the frames a `wait N` asks for, else 0.</summary>
    static int Apply(string[] w)
    {
        KeyCode key = default;
        bool hasKey = w.Length == 2 && Enum.TryParse(w[1], true, out key);
        try
        {
            switch (w.Length > 0 ? w[0] : "")
            {
                case "key" when hasKey: Engine.PressKey(key); return 0;
                case "hold" when hasKey: Engine.HoldKey(key); return 0;
                case "release" when hasKey: Engine.ReleaseKey(key); return 0;
                case "mouse" when w.Length == 3: Engine.SetMousePosition(float.Parse(w[1], CultureInfo.InvariantCulture), float.Parse(w[2], CultureInfo.InvariantCulture)); return 0;
                case "button" when w.Length == 3: Engine.SetMouseButton(int.Parse(w[1], CultureInfo.InvariantCulture), w[2] == "down"); return 0;
                case "wait" when w.Length == 2: return Math.Max(0, int.Parse(w[1], CultureInfo.InvariantCulture));
                case "screen":
                    foreach (var label in UnityEngine.Object.FindObjectsByType<TextMesh>(FindObjectsSortMode.None))
                        if (label.GetComponent<MeshRenderer>().enabled) Console.WriteLine("[SCREEN] " + label.name + ": " + label.text.Replace('\n', ' '));
                    return 0;
                case "object" when w.Length == 8:
                    var scale = new Vector3(float.Parse(w[2], CultureInfo.InvariantCulture), float.Parse(w[3], CultureInfo.InvariantCulture), float.Parse(w[4], CultureInfo.InvariantCulture));
                    var position = new Vector3(float.Parse(w[5], CultureInfo.InvariantCulture), float.Parse(w[6], CultureInfo.InvariantCulture), float.Parse(w[7], CultureInfo.InvariantCulture));
                    var box = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    box.name = w[1];
                    box.transform.localScale = scale;
                    box.transform.position = position;
                    return 0;
                case "quit": Application.Quit(0); return 0;
                case "": return 0;
            }
        }
        catch (FormatException) { }
        catch (OverflowException) { }
        Console.Error.WriteLine("[Player] unknown command: " + string.Join(" ", w));
        return 0;
    }
}
