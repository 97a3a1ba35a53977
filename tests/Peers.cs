using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The programs of a network test, all on this machine: the master server, the standalone
    /// server and other players run as child processes fed commands through stdin; this process is
    /// the first player, its frames paced to real time. Dispose ends the children it started.
    /// </summary>
    public sealed class Peers : IDisposable
    {
        private readonly List<Child> children = new List<Child>();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private long frames;
        private int marks;
        private readonly FileStream turn = Turn();

        /// <summary>
        /// The ports are fixed, so test runs on this machine take turns at the network tests.
        /// </summary>
        private static FileStream Turn()
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    return new FileStream(Path.Combine(Path.GetTempPath(), "lightcycle-network-tests.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException) when (waited.Elapsed.TotalMinutes < 5)
                {
                    Thread.Sleep(200);
                }
            }
        }

        public sealed class Child
        {
            public Process Process;
            public readonly List<string> Lines = new List<string>();

            public void Send(params string[] commands)
            {
                foreach (string command in commands)
                {
                    Process.StandardInput.WriteLine(command);
                }
                Process.StandardInput.Flush();
            }

            public int Count(string text)
            {
                lock (Lines)
                {
                    return Lines.Count(l => l.Contains(text));
                }
            }
        }

        /// <summary>
        /// A built program of this solution, in the configuration the tests were built in.
        /// </summary>
        private static string Built(string project, string dll)
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            string config = dir.FullName.Contains("Release") ? "Release" : "Debug";
            while (!File.Exists(Path.Combine(dir.FullName, "Game.sln")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, project, "bin", config, "net10.0", dll);
        }

        public Child Start(string project, string dll, string args, string ready)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Built(project, dll) + "\" " + args);
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            Child child = new Child();
            child.Process = Process.Start(info);
            DataReceivedEventHandler take = (s, e) => { if (e.Data != null) lock (child.Lines) child.Lines.Add(e.Data); };
            child.Process.OutputDataReceived += take;
            child.Process.ErrorDataReceived += take;
            child.Process.BeginOutputReadLine();
            child.Process.BeginErrorReadLine();
            children.Add(child);
            Assert.True(ready == null || Until(() => child.Count(ready) > 0, 20), "no '" + ready + "' from " + dll);
            return child;
        }

        /// <summary>
        /// How many lines with this text the child programs printed, all together.
        /// </summary>
        public int Count(string text)
        {
            return children.Sum(c => c.Count(text));
        }

        public Child Master()
        {
            return Start("stubs/MasterServer", "MasterServer.dll", "", "Master server listening on 127.0.0.1:23457");
        }

        public Child Server()
        {
            return Start("example", "Example.dll", "--server", "now listing for connections");
        }

        /// <summary>
        /// Another player, logged in under this name.
        /// </summary>
        public Child Player(string name)
        {
            Child player = Start("example", "Example.dll", "", null);
            player.Send("frames 2", "click [C]onfigure", "frames 2", "click [M]ultiplayer", "frames 2", "type 0 " + name, "frames 2", "click [L]ogin", "wait 2");
            return player;
        }

        /// <summary>
        /// The master server, the standalone server, and Alice here and Bob in a child logged in.
        /// </summary>
        public Child Lobby()
        {
            Master();
            Server();
            Local("Alice", true);
            Child bob = Player("Bob");
            Assert.True(Until(() => Shows("Users online: 2"), 15), "Bob did not come");
            return bob;
        }

        /// <summary>
        /// This process's player on the multiplayer screen under this name; logs in when asked.
        /// </summary>
        public void Local(string name, bool login)
        {
            Harness.Start();
            Harness.Frames(1);
            Harness.Click("[C]onfigure");
            Harness.Click("[M]ultiplayer");
            GUIHost.Type(0, name);
            Harness.Frames(1);
            if (login)
            {
                Harness.Click("[L]ogin");
                Assert.True(Until(() => Network.isClient, 10), "not connected");
            }
        }

        /// <summary>
        /// Runs this player's frames in step with real time until the condition holds; false when
        /// the seconds pass first.
        /// </summary>
        public bool Until(Func<bool> condition, float seconds)
        {
            long end = clock.ElapsedMilliseconds + (long)(seconds * 1000);
            while (!condition())
            {
                if (clock.ElapsedMilliseconds > end)
                {
                    return false;
                }
                long wait = (long)(frames * Engine.Step * 1000) - clock.ElapsedMilliseconds;
                if (wait > 0)
                {
                    Thread.Sleep((int)wait);
                }
                else if (wait < -1000)
                {
                    frames = clock.ElapsedMilliseconds / (long)(Engine.Step * 1000);
                }
                Engine.Frame();
                frames++;
            }
            return true;
        }

        public void Run(float seconds)
        {
            Until(() => false, seconds);
        }

        public void Click(string text)
        {
            GUIHost.Click(text);
            Run(0.05f);
        }

        public void Key(string key)
        {
            UnityEngine.Input.Press(key);
            Run(0.05f);
        }

        /// <summary>
        /// This player's screen has a control with exactly this line, or a line holding the text.
        /// </summary>
        public static bool Shows(string text)
        {
            return GUIHost.LastFrame.Any(l => l == text || l.Contains(text));
        }

        /// <summary>
        /// The number of the first text field on this player's screen that holds the text.
        /// </summary>
        public static int Field(string text)
        {
            foreach (string line in GUIHost.LastFrame.Where(l => l.Contains("[textfield ")))
            {
                string[] parts = line.Substring(line.IndexOf("[textfield ") + 11).Split(new char[] { ']' }, 2);
                if (parts[1].Trim() == text)
                {
                    return int.Parse(parts[0]);
                }
            }
            return -1;
        }

        /// <summary>
        /// The number of the chat window's input field among these drawn lines.
        /// </summary>
        public static int ChatField(IEnumerable<string> lines)
        {
            return int.Parse(lines.Last(l => l.StartsWith("  [textfield")).Substring(13).TrimEnd(']'));
        }

        /// <summary>
        /// What the child draws in one more frame after the commands already sent to it.
        /// </summary>
        public List<string> Gui(Child child)
        {
            string mark = "mark" + ++marks;
            int from = child.Lines.Count;
            child.Send("frames 1", "gui", mark);
            Assert.True(Until(() => child.Count("unknown command: " + mark) > 0, 30), "no gui from child");
            lock (child.Lines)
            {
                return child.Lines.Skip(from).Where(l => (l.StartsWith("[") || l.StartsWith("  [")) && !l.StartsWith("[INFO]") && !l.StartsWith("[DEBUG]")).ToList();
            }
        }

        public void Dispose()
        {
            Engine.Reset();
            foreach (Child child in children)
            {
                if (!child.Process.HasExited)
                {
                    child.Process.Kill(true);
                }
                child.Process.WaitForExit(5000);
                child.Process.Dispose();
            }
            turn.Dispose();
        }
    }
}
