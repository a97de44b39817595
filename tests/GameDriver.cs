using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MrBeatLoop
{
    /// <summary>
    /// Runs the real Game1 in a window under Xvfb and steps a test's script once a frame, after the
    /// game's own update. The script yields what to wait for; keys reach the game through xdotool,
    /// as a player's do. MonoGame runs one game in a process, so each script gets a process of its
    /// own, with its own home folder, which the storage device lives in.
    /// </summary>
    class GameDriver : Game1
    {
        private const int m_timeoutFrames = 1800;

        private IEnumerator<Func<bool>> m_script;
        private Func<bool> m_waitFor;
        private int m_waited;
        private Exception m_failure;
        private bool m_scriptDone;
        private bool m_captureWanted;

        public List<string> m_statesSeen = new List<string>();
        public Color[] m_screen;
        public string m_home = Environment.GetEnvironmentVariable("HOME");

        /// <summary>
        /// Runs the script, a static method of a test class, in a new game process and fails with
        /// what that process wrote if the script fails.
        /// </summary>
        public static void run(bool trial, string home, Func<GameDriver, IEnumerable<Func<bool>>> script)
        {
            ProcessStartInfo start = new ProcessStartInfo(Environment.ProcessPath);
            start.ArgumentList.Add(typeof(GameDriver).Assembly.Location);
            start.ArgumentList.Add(script.Method.DeclaringType.FullName);
            start.ArgumentList.Add(script.Method.Name);
            start.ArgumentList.Add(trial.ToString());
            start.Environment["HOME"] = home;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process game = Process.Start(start))
            {
                System.Threading.Tasks.Task<string> errors = game.StandardError.ReadToEndAsync();
                string output = game.StandardOutput.ReadToEnd();
                bool ended = game.WaitForExit(120000);
                if (!ended)
                {
                    game.Kill();
                }
                Assert.True(ended && game.ExitCode == 0, output + errors.Result);
            }
        }

        public static int Main(string[] args)
        {
            Guide.IsTrialMode = bool.Parse(args[2]);
            MethodInfo script = Type.GetType(args[0]).GetMethod(args[1], BindingFlags.Static | BindingFlags.NonPublic);
            GameDriver game = new GameDriver();
            game.m_script = ((IEnumerable<Func<bool>>)script.Invoke(null, new object[] { game })).GetEnumerator();
            game.Run();
            if (game.m_failure != null)
            {
                Console.Error.WriteLine(game.m_failure);
                return 1;
            }
            return 0;
        }

        public static string newHome()
        {
            string home = Path.Combine(Path.GetTempPath(), "mrbeatloop-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            return home;
        }

        /// <summary>
        /// The folder that the game's storage container "Mr BeatLoop" stands in.
        /// </summary>
        public static string saves(string home)
        {
            return Directory.CreateDirectory(Path.Combine(home, "Mr BeatLoop")).FullName;
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (m_failure != null || m_scriptDone)
            {
                return;
            }
            try
            {
                if (m_statesSeen.Count == 0 || m_statesSeen[m_statesSeen.Count - 1] != state())
                {
                    m_statesSeen.Add(state());
                }
                if (m_waitFor != null && !m_waitFor())
                {
                    if (++m_waited > m_timeoutFrames)
                    {
                        throw new TimeoutException("Waited too long in state " + state());
                    }
                    return;
                }
                m_waited = 0;
                if (m_script.MoveNext())
                {
                    m_waitFor = m_script.Current;
                }
                else
                {
                    m_scriptDone = true;
                    Exit();
                }
            }
            catch (Exception e)
            {
                m_failure = e;
                Exit();
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            if (m_captureWanted)
            {
                Color[] screen = new Color[1280 * 720];
                GraphicsDevice.GetBackBufferData(screen);
                m_screen = screen;
                m_captureWanted = false;
            }
        }

        public static T get<T>(object target, string name)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                {
                    return (T)field.GetValue(target);
                }
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        public State currentState()
        {
            return get<State>(get<StateManager>(this, "m_stateMan"), "m_currentState");
        }

        public string state()
        {
            return currentState().getName();
        }

        public LoopInstrumentBank bank()
        {
            return get<LoopInstrumentBank>(this, "m_loopBank");
        }

        public PersistentData data()
        {
            return get<PersistentData>(this, "m_persistentData");
        }

        public Loop current()
        {
            return get<Loop>(bank(), "m_currentLoopData");
        }

        public Color pixel(int x, int y)
        {
            return m_screen[y * 1280 + x];
        }

        public Func<bool> until(string stateName)
        {
            return () => state() == stateName;
        }

        public Func<bool> frames(int count)
        {
            int seen = 0;
            return () => ++seen >= count;
        }

        /// <summary>
        /// Reads the screen as the next frame draws it, into m_screen.
        /// </summary>
        public Func<bool> capture()
        {
            m_screen = null;
            m_captureWanted = true;
            return () => m_screen != null;
        }

        /// <summary>
        /// Presses a key (an xdotool key name) for a tenth of a second: long enough for the game to
        /// see it on several frames, short enough to move the grid cursor one cell.
        /// </summary>
        public Func<bool> press(string key)
        {
            return hold(key, 0.1);
        }

        public Func<bool> hold(string key, double seconds)
        {
            Process xdotool = Process.Start("xdotool", "keydown " + key + " sleep " + seconds.ToString(CultureInfo.InvariantCulture) + " keyup " + key);
            int after = 0;
            return () => xdotool.HasExited && ++after > 3;
        }

        /// <summary>
        /// From the start to the grid with a new loop: CREATE NEW LOOP on the New/Load screen.
        /// </summary>
        public IEnumerable<Func<bool>> toGrid()
        {
            yield return until("load_new");
            yield return press("space");
            yield return until("game_state");
        }

        /// <summary>
        /// Steps the grid cursor with a key until it stands in the given column and row.
        /// </summary>
        public IEnumerable<Func<bool>> moveTo(int column, int row)
        {
            while (get<int>(bank(), "m_x") != column)
            {
                yield return press(get<int>(bank(), "m_x") < column ? "d" : "a");
            }
            while (get<int>(bank(), "m_y") != row)
            {
                yield return press(get<int>(bank(), "m_y") < row ? "s" : "w");
            }
        }

        /// <summary>
        /// Writes a loop file as the game saves one: every cell off but the given ones, then the
        /// tempo.
        /// </summary>
        public static void writeLoop(string home, int slot, int bpm, params int[][] onCells)
        {
            Loop loop = new Loop(null);
            foreach (int[] cell in onCells)
            {
                loop.set(cell[0], cell[1], cell[2], Loop.NoteState.eOn);
            }
            using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(saves(home), "loop" + slot + ".txt"))))
            {
                for (int x = 0; x < 16; ++x)
                {
                    for (int y = 0; y < 16; ++y)
                    {
                        for (int z = 0; z < 12; ++z)
                        {
                            writer.Write((int)loop.get(x, y, z));
                        }
                    }
                }
                writer.Write(bpm);
            }
        }
    }
}
