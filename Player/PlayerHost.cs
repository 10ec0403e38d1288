/*
 * Drives the engine from typed text commands. The constructor registers the scenes. Start loads
 * the first scene and then calls Settle, which runs frames until background work has gone quiet.
 * Execute strips any '#' comment from a line, dispatches on its first word and settles again
 * before returning. Screen targets are found through ScreenText, keys and mouse buttons are
 * pressed through InputState, and time only moves through EngineLoop.Frame. _workerThreads holds
 * the busy worker-thread count sampled before each command, and Settle compares against it. An
 * argument error of the index or format kind becomes a one-line refusal, and the command loop goes
 * on.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MisaRia.Player
{
    /// <summary>
    /// Does Unity's part for the project: loads a scene that Scenes registered, runs the frame loop
    /// and turns the typed commands (README) into screen, mouse and keyboard input.
    /// </summary>
    public class PlayerHost
    {
        /// <summary>
        /// Upper bound on Settle's wall-clock wait. Once it has passed, Settle returns even while
        /// EngineLoop still reports busy.
        /// </summary>
        private const float SettleSeconds = 10f;

        public PlayerHost()
        {
            // Runs once per host, before Start can load any scene by name.
            Scenes.RegisterAll();
        }

        /// <summary>
        /// Baseline from EngineLoop.BusyWorkerThreads. It is refreshed by Start and by each
        /// non-blank command, and Settle passes it to IsBusy.
        /// </summary>
        private int _workerThreads;

        public bool HasQuit => EngineLoop.HasQuit;

        /// <summary>Loads a scene as the first one, then lets it settle.</summary>
        public void Start(string scene)
        {
            // Sampled before the load, so threads that the load starts count against this
            // baseline.
            _workerThreads = EngineLoop.BusyWorkerThreads();
            EngineLoop.LoadSceneNow(scene);
            Settle();
        }

        /// <summary>Runs one typed command and returns what it prints.</summary>
        public string Execute(string line)
        {
            // Everything after the first '#' is dropped, so "click Ok # note" yields ["click",
            // "Ok"]. A null separator array makes Split cut at any whitespace, and empty entries
            // are removed.
            int hash = line.IndexOf('#');
            var words = (hash >= 0 ? line.Substring(0, hash) : line).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // A blank or comment-only line returns "" without sampling threads or running a frame.
            if (words.Length == 0)
            {
                return "";
            }
            _workerThreads = EngineLoop.BusyWorkerThreads();
            try
            {
                switch (words[0])
                {
                    case "show":
                        // Returns at once and skips Settle. With no argument, ScreenText.Show gets
                        // null.
                        return ScreenText.Show(words.Length > 1 ? Rest(line, 1) : null);
                    case "click":
                        // Rest keeps the spaces inside a path, which words[1] would cut off.
                        Interact(Rest(line, 1), o => ScreenText.Click(o));
                        break;
                    case "double":
                        // Two clicks with exactly one frame between them.
                        Interact(Rest(line, 1), o =>
                        {
                            ScreenText.Click(o);
                            EngineLoop.Frame();
                            ScreenText.Click(o);
                        });
                        break;
                    case "type":
                        // The target is the single word words[1], and the text is the rest after
                        // the second word: "type Name hello world" types "hello world".
                        Interact(words[1], o => ScreenText.Type(o, Rest(line, 2)));
                        break;
                    case "choose":
                        Interact(words[1], o => ScreenText.Choose(o, words[2]));
                        break;
                    case "key":
                        // "key Space 3" holds the key for three frames, and a missing count means
                        // 1. A non-numeric count throws FormatException, which the catch below
                        // turns into a refusal.
                        HoldKey(words[1], words.Length > 2 ? int.Parse(words[2]) : 1);
                        break;
                    case "point":
                        // Camera.main finds the camera tagged MainCamera, as ParcelEditorScene
                        // tags its camera.
                        var camera = Camera.main;
                        if (camera == null)
                        {
                            return "no main camera";
                        }
                        // World coordinates are projected to screen pixels, and the projected z is
                        // dropped. Words after the third coordinate are mouse options.
                        var screenPoint = camera.WorldToScreenPoint(new Vector3(Number(words[1]), Number(words[2]), Number(words[3])));
                        Mouse(screenPoint.x, screenPoint.y, words.Skip(4).ToArray());
                        break;
                    case "mouse":
                        Mouse(Number(words[1]), Number(words[2]), words.Skip(3).ToArray());
                        break;
                    case "file":
                        try
                        {
                            // "file cancel" answers null; any other argument text is passed
                            // through as the answer.
                            SimpleFileBrowser.FileBrowser.Answer(words.Length > 1 && words[1] == "cancel" ? null : Rest(line, 1));
                        }
                        catch (Exception e)
                        {
                            // As in Unity, what the dialog's callback throws is logged and the program runs on
                            UnityEngine.Debug.LogException(e);
                        }
                        break;
                    case "wait":
                        // Seconds become frames, rounded up: "wait 0.05" with a FrameStep of 0.02
                        // gives 2.5, so 3 frames run.
                        RunFrames(Mathf.CeilToInt(Number(words[1]) / EngineLoop.FrameStep));
                        break;
                    case "scene":
                        // Returns the active scene name without running any frame.
                        return SceneManager.GetActiveScene().name;
                    case "quit":
                        Application.Quit();
                        break;
                    default:
                        // An unknown word returns without running any frame.
                        return $"unknown command: {words[0]}";
                }
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
            {
                // A command typed without the arguments that it reads is refused, and the Player runs on
                return $"{words[0]}: missing or wrong argument";
            }
            // Only commands that break out of the switch reach this point, so each input command
            // is followed by frames until the work settles.
            Settle();
            return "";
        }

        /// <summary>
        /// Works on the raw line rather than on words, so spacing inside an argument survives. It
        /// drops the comment, then removes skip leading words, each up to its first space plus the
        /// whitespace after it: "type Field a  b" with skip 2 gives "a  b". With fewer words than
        /// skip, it returns "".
        /// </summary>
        private static string Rest(string line, int skip)
        {
            int hash = line.IndexOf('#');
            var text = (hash >= 0 ? line.Substring(0, hash) : line).Trim();
            for (int i = 0; i < skip; i++)
            {
                int space = text.IndexOf(' ');
                text = space < 0 ? "" : text.Substring(space + 1).TrimStart();
            }
            return text.TrimEnd();
        }

        /// <summary>
        /// Invariant culture makes "0.5" parse the same whatever the machine's locale is.
        /// </summary>
        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>
        /// A path that finds nothing is reported straight to standard output rather than returned.
        /// The action is skipped, and Execute still settles afterwards.
        /// </summary>
        private static void Interact(string path, Action<GameObject> action)
        {
            var target = ScreenText.Find(path);
            if (target == null)
            {
                Console.Out.WriteLine($"not found: {path}");
                return;
            }
            action(target);
        }

        /// <summary>
        /// Runs at least one held frame even for a count of 0 or less. After the key is released,
        /// one more frame runs so the release is seen.
        /// </summary>
        private static void HoldKey(string key, int frames)
        {
            InputState.Set(key, true);
            RunFrames(Math.Max(1, frames));
            InputState.Set(key, false);
            EngineLoop.Frame();
        }

        /// <summary>
        /// Options may come in any order, and the first button word and the first mode word win
        /// (defaults: left, click). The button maps left to Mouse0, right to Mouse1 and middle to
        /// Mouse2.
        /// </summary>
        private static void Mouse(float x, float y, string[] options)
        {
            string button = options.FirstOrDefault(o => o == "left" || o == "right" || o == "middle") ?? "left";
            string key = "Mouse" + (button == "left" ? 0 : button == "right" ? 1 : 2);
            string mode = options.FirstOrDefault(o => o == "down" || o == "up" || o == "click" || o == "scroll") ?? "click";
            InputState.MousePosition = new Vector3(x, y, 0f);
            switch (mode)
            {
                case "scroll":
                    // The amount is the last option: "mouse 10 20 scroll -1" scrolls by -1. If
                    // "scroll" is itself last, parsing it throws FormatException, and Execute
                    // refuses the command.
                    InputState.Scroll = new Vector2(0f, Number(options.Last()));
                    EngineLoop.Frame();
                    break;
                case "down":
                    InputState.Set(key, true);
                    EngineLoop.Frame();
                    break;
                case "up":
                    InputState.Set(key, false);
                    EngineLoop.Frame();
                    break;
                default:
                    // A click spends three frames: one to move to the position, one with the
                    // button down, one with it up.
                    EngineLoop.Frame();
                    InputState.Set(key, true);
                    EngineLoop.Frame();
                    InputState.Set(key, false);
                    EngineLoop.Frame();
                    break;
            }
        }

        public static void RunFrames(int count)
        {
            // Stops early once the loop has quit, so a wait after quit runs nothing.
            for (int i = 0; i < count && !EngineLoop.HasQuit; i++)
            {
                EngineLoop.Frame();
            }
        }

        /// <summary>Runs frames until the work that the last command started has settled, or 10 s have passed.</summary>
        private void Settle()
        {
            // One frame always runs. After that, two frames in a row without busy work end the
            // wait. A busy frame resets that count and sleeps 5 ms before the next frame. The time
            // limit or a quit also ends the wait.
            var clock = Stopwatch.StartNew();
            RunFrames(1);
            int quiet = 0;
            while (quiet < 2 && clock.Elapsed.TotalSeconds < SettleSeconds && !EngineLoop.HasQuit)
            {
                if (EngineLoop.IsBusy(_workerThreads))
                {
                    quiet = 0;
                    Thread.Sleep(5);
                }
                else
                {
                    quiet++;
                }
                EngineLoop.Frame();
            }
        }
    }
}
