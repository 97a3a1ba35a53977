using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The engine's part of starting the game: registers the scenes, loads Startup, runs frames
    /// paced to real time and takes commands from standard input, one a line:
    /// frames N, wait S, key NAME, hold NAME, release NAME, click TEXT, type N TEXT, slide N VALUE,
    /// mouse down|drag|up X Y, gui, objects. Blank lines and lines starting with # are skipped; the
    /// input's end quits.
    /// Options: --server (the headless standalone server, which runs frames between commands too),
    /// --debug (debug log lines).
    /// </summary>
    public static class Program
    {
        private static readonly Stopwatch clock = new Stopwatch();
        private static long framesRun;
        private static readonly System.Collections.Concurrent.ConcurrentQueue<string> input = new System.Collections.Concurrent.ConcurrentQueue<string>();
        private static volatile bool inputEnded;

        public static int Main(string[] args)
        {
            foreach (string arg in args)
            {
                if (arg == "--server")
                {
                    Scenes.StandaloneServer = true;
                }
                else if (arg == "--debug")
                {
                    Engine.DebugBuild = true;
                }
            }
            Scenes.Register();
            Engine.LoadLevelNow("Startup");
            clock.Start();

            // The standalone server runs frames while it waits for a command; a player only on command.
            Thread reader = new Thread(ReadInput);
            reader.IsBackground = true;
            reader.Start();
            while (!Engine.HasQuit)
            {
                bool ended = inputEnded;
                string line;
                if (!input.TryDequeue(out line))
                {
                    if (ended)
                    {
                        break;
                    }
                    if (Scenes.StandaloneServer)
                    {
                        Frames(1);
                    }
                    else
                    {
                        Thread.Sleep(1);
                    }
                    continue;
                }
                // The end stays: a button's text may end in spaces (the colour swatches).
                line = line.TrimStart();
                if (line.TrimEnd().Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                try
                {
                    Run(line);
                }
                catch (Exception e)
                {
                    Console.WriteLine("? " + e.Message);
                }
            }
            Engine.Shutdown();
            return 0;
        }

        private static void ReadInput()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                input.Enqueue(line);
            }
            inputEnded = true;
        }

        private static void Run(string line)
        {
            string[] parts = line.Split(new char[] { ' ' }, 2);
            string rest = parts.Length > 1 ? parts[1] : "";
            switch (parts[0])
            {
                case "frames":
                    Frames(int.Parse(rest, CultureInfo.InvariantCulture));
                    break;
                case "wait":
                    Frames((int)Math.Ceiling(float.Parse(rest, CultureInfo.InvariantCulture) / Engine.Step));
                    break;
                case "key":
                    UnityEngine.Input.Press(rest);
                    break;
                case "hold":
                    UnityEngine.Input.Hold(rest);
                    break;
                case "release":
                    UnityEngine.Input.Release(rest);
                    break;
                case "click":
                    GUIHost.Click(rest);
                    break;
                case "type":
                    string[] typed = rest.Split(new char[] { ' ' }, 2);
                    GUIHost.Type(int.Parse(typed[0]), typed.Length > 1 ? typed[1] : "");
                    break;
                case "slide":
                    string[] slid = rest.Split(' ');
                    GUIHost.Slide(int.Parse(slid[0]), float.Parse(slid[1], CultureInfo.InvariantCulture));
                    break;
                case "mouse":
                    string[] mouse = rest.Split(' ');
                    EventType kind = mouse[0] == "down" ? EventType.MouseDown : (mouse[0] == "up" ? EventType.MouseUp : EventType.MouseDrag);
                    UnityEngine.Event.Mouse(kind, new Vector2(float.Parse(mouse[1], CultureInfo.InvariantCulture), float.Parse(mouse[2], CultureInfo.InvariantCulture)));
                    break;
                case "gui":
                    foreach (string control in GUIHost.LastFrame)
                    {
                        Console.WriteLine(control);
                    }
                    break;
                case "objects":
                    foreach (string shown in Screen())
                    {
                        Console.WriteLine(shown);
                    }
                    break;
                default:
                    Console.WriteLine("? unknown command: " + line);
                    break;
            }
        }

        /// <summary>
        /// Runs frames, each no earlier than its time, so that several programs keep step.
        /// </summary>
        private static void Frames(int count)
        {
            for (int i = 0; i < count && !Engine.HasQuit; i++)
            {
                long due = (long)(framesRun * Engine.Step * 1000);
                long wait = due - clock.ElapsedMilliseconds;
                if (wait > 0)
                {
                    Thread.Sleep((int)wait);
                }
                else if (wait < -100)
                {
                    // Time spent idle between commands is not made up for with a burst of frames.
                    framesRun = (long)(clock.ElapsedMilliseconds / (Engine.Step * 1000));
                }
                Engine.Frame();
                framesRun++;
            }
        }

        /// <summary>
        /// What the screen would show: the active cameras, then every active object that is drawn,
        /// with its position and colour.
        /// </summary>
        public static System.Collections.Generic.List<string> Screen()
        {
            System.Collections.Generic.List<string> shown = new System.Collections.Generic.List<string>();
            foreach (Camera camera in UnityEngine.Object.FindObjectsOfType(typeof(Camera)))
            {
                if (camera.enabled)
                {
                    shown.Add(string.Format("camera {0} at {1}", camera.name, camera.transform.position));
                }
            }
            foreach (Renderer renderer in UnityEngine.Object.FindObjectsOfType(typeof(Renderer)))
            {
                if (renderer.enabled)
                {
                    shown.Add(string.Format("{0} at {1} {2}", renderer.name, renderer.transform.position, renderer.material.color));
                }
            }
            return shown;
        }
    }
}
