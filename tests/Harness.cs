using System;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the game as the example program does (its own scenes), with the engine and the
    /// game's singletons reset, and drives frames directly.
    /// </summary>
    public static class Harness
    {
        public static void Start()
        {
            Engine.Reset();
            Engine.LogWriter = null;
            foreach (Type type in typeof(MainConfig).Assembly.GetTypes())
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (field.FieldType == type && !field.IsInitOnly && !field.IsLiteral)
                    {
                        field.SetValue(null, null);
                    }
                }
            }
            UnityEngine.Random.seed = 7;
            Example.Scenes.StandaloneServer = false;
            Example.Scenes.Register();
            Engine.LoadLevelNow("Startup");
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Engine.Frame();
            }
        }

        public static void Wait(float seconds)
        {
            Frames((int)Math.Ceiling(seconds / Engine.Step));
        }

        public static void Click(string text)
        {
            GUIHost.Click(text);
            Frames(1);
        }

        public static void Key(string key)
        {
            UnityEngine.Input.Press(key);
            Frames(1);
        }

        /// <summary>
        /// Configure, pick the mode by its toggle, play, and wait until the level runs (for
        /// <paramref name="seconds"/> after the click).
        /// </summary>
        public static void Play(string modeToggle, float seconds = 12)
        {
            Frames(1);
            Click("[C]onfigure");
            Frames(1);
            if (modeToggle != null)
            {
                Click(modeToggle);
                Frames(1);
            }
            Click("[P]lay");
            Wait(seconds);
        }

        public static bool Logged(string text)
        {
            foreach (string line in Engine.Log)
            {
                if (line.Contains(text))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
