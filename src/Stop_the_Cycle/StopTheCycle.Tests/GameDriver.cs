using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StopTheCycle.Tests
{
    /// <summary>
    /// Runs a real Game1 as Program.Main does, on one thread kept for every game, and runs the test's code between
    /// its frames. Input goes through the X server (xdotool), as a player's does.
    /// </summary>
    public sealed class GameDriver : IDisposable
    {
        /// <summary>
        /// Shared by every driver. A game's Run holds this thread until the game exits, so the next
        /// driver's game starts only after it.
        /// </summary>
        private static readonly BlockingCollection<Action> gameThread = StartGameThread();
        private readonly ConcurrentQueue<Action> actions = new ConcurrentQueue<Action>();
        /// <summary>
        /// Completes when Run returns: null on a normal exit, else the exception that ended it.
        /// </summary>
        private readonly TaskCompletionSource<Exception> exited = new TaskCompletionSource<Exception>();

        public Game1 Game { get; private set; }
        private bool HasExited => exited.Task.IsCompleted;

        public GameDriver()
        {
            // Each game starts as in a new process: full speed, and MonoGame's wheel count at 0.
            Game1.currentTimeMultiplier = Game1.maxMultiplierTime;
            typeof(Mouse).GetField("ScrollY", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
            // Built and run on the game thread; Run returns only when the game exits.
            gameThread.Add(() =>
            {
                try
                {
                    using (Game1 game = new Game1())
                    {
                        Game = game;
                        game.Components.Add(new Hook(game, actions));
                        game.Run();
                    }
                    exited.SetResult(null);
                }
                catch (Exception e)
                {
                    exited.SetResult(e);
                }
            });
            // Waits for the first Update, so the constructor returns with Game set and frames
            // running.
            Do(() => { });
        }

        private static BlockingCollection<Action> StartGameThread()
        {
            // MonoGame keeps some GL entry points from the first game; held loaded, EGL's libraries keep them valid
            // (closed with the last window, they would come back elsewhere).
            NativeLibrary.Load("libEGL.so.1");
            BlockingCollection<Action> queue = new BlockingCollection<Action>();
            // Background, so a game left running never keeps the test process alive.
            new Thread(() => { foreach (Action a in queue.GetConsumingEnumerable()) a(); }) { IsBackground = true }.Start();
            return queue;
        }

        /// <summary>Runs f on the game's thread at the end of its next Update and returns its result.</summary>
        public T Do<T>(Func<T> f)
        {
            TaskCompletionSource<T> result = new TaskCompletionSource<T>();
            actions.Enqueue(() =>
            {
                // A failing f, assertions included, is handed back to the caller instead of ending
                // the game's loop.
                try { result.SetResult(f()); }
                catch (Exception e) { result.SetException(e); }
            });
            return Await(result);
        }

        public void Do(Action a) => Do(() => { a(); return 0; });

        /// <summary>Checks the condition at the end of every Update until it holds.</summary>
        public void WaitUntil(Func<bool> condition, double seconds)
        {
            TaskCompletionSource<bool> result = new TaskCompletionSource<bool>();
            Stopwatch watch = Stopwatch.StartNew();
            Action check = null;
            // Re-enqueued on a miss, so the condition is checked once per Update; the limit is
            // wall-clock time, not frames.
            check = () =>
            {
                try
                {
                    if (condition()) result.SetResult(true);
                    else if (watch.Elapsed.TotalSeconds > seconds) result.SetResult(false);
                    else actions.Enqueue(check);
                }
                catch (Exception e) { result.SetException(e); }
            };
            actions.Enqueue(check);
            Assert.True(Await(result), "not reached within " + seconds + " s");
        }

        private T Await<T>(TaskCompletionSource<T> result)
        {
            // Also wakes when the game ends, so a crashed game fails the test at once instead of
            // after 120 s.
            Task.WaitAny(new Task[] { result.Task, exited.Task }, TimeSpan.FromSeconds(120));
            // HasExited comes first, as Result on an unfinished task would block.
            Assert.True(result.Task.IsCompleted, "the game stopped running frames: " + (HasExited ? exited.Task.Result : null));
            // GetResult rethrows f's own exception rather than an AggregateException.
            return result.Task.GetAwaiter().GetResult();
        }

        public bool WaitForExit(double seconds) => exited.Task.Wait(TimeSpan.FromSeconds(seconds)) && exited.Task.Result == null;

        /// <summary>Reads a private field of the game; call it on the game's thread.</summary>
        public T Field<T>(string name) => (T)typeof(Game1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);

        private static void Xdotool(string args)
        {
            using (Process p = Process.Start("xdotool", args))
            {
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }

        /// <summary>A left click held across frames; returns once an Update has seen its release.</summary>
        public void Click(int x, int y)
        {
            // The button is held 0.3 s so that at least one Update sees it down before the
            // release.
            Xdotool($"mousemove {x} {y} mousedown 1 sleep 0.3 mouseup 1");
            NextFrames();
        }

        /// <summary>Wheel notches, up (positive) or down; returns once an Update has seen them.</summary>
        public void Scroll(int notches)
        {
            // In X, buttons 4 and 5 are the wheel's up and down.
            Xdotool($"mousemove 20 20 click --repeat {Math.Abs(notches)} --delay 20 {(notches > 0 ? 4 : 5)}");
            NextFrames();
        }

        /// <summary>Waits for two Updates, the second begun after this call, or for the game's end.</summary>
        private void NextFrames()
        {
            // The first action may run in an Update begun before the input arrived; the second
            // runs in one begun after it.
            for (int i = 0; i < 2; i++)
            {
                TaskCompletionSource<bool> frame = new TaskCompletionSource<bool>();
                actions.Enqueue(() => frame.SetResult(true));
                Task.WaitAny(new Task[] { frame.Task, exited.Task }, TimeSpan.FromSeconds(120));
            }
        }

        public void Dispose()
        {
            if (!HasExited)
            {
                actions.Enqueue(() => Game.Exit());
            }
            // Until the game exits, the shared thread can run no other game.
            WaitForExit(30);
        }

        private sealed class Hook : GameComponent
        {
            private readonly ConcurrentQueue<Action> actions;

            public Hook(Game game, ConcurrentQueue<Action> actions) : base(game)
            {
                this.actions = actions;
            }

            public override void Update(GameTime gameTime)
            {
                // One action per Update, so each queued step sees a later frame than the one
                // before.
                if (actions.TryDequeue(out Action a))
                {
                    a();
                }
            }
        }
    }
}
