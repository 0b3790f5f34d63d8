/*
 * A background thread feeds standard input lines into a BlockingCollection while the main thread
 * drains it. Queued commands run one after another, and the player loop advances by one frame only
 * when the queue is empty. Main ends when the game asks to quit or when the input has ended and
 * every line has run, and the backend is disposed on the way out.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DaldeZo.Start
{
    /// <summary>
    /// Starts the backend stand-in and the game, runs the player loop in real time and reads touches from
    /// standard input: tap/press/release PATH, link PATH LINKID, drag PATH DX DY, type PATH TEXT, wait SECONDS, screen, pause,
    /// resume, quit. At the end of the input the program quits.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// One 60 Hz frame, about 0.0167 s, used both as the idle step and as the step size of
        /// wait.
        /// </summary>
        const float Frame = 1f / 60f;

        public static int Main()
        {
            using var backend = Host.StartBackend();
            Console.WriteLine($"[host] backend on {backend.BaseUrl}, data in {Application.persistentDataPath}");
            var lines = new BlockingCollection<string>();
            // Console.ReadLine blocks, so it runs off the main thread; IsBackground lets the
            // process exit while that thread is still waiting for input.
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            Host.LoadStartScene();
            while (!PlayerLoop.QuitRequested)
            {
                // A zero timeout never blocks, and continue sends the next queued line through
                // before any frame runs.
                if (lines.TryTake(out var line, 0))
                {
                    Run(line.Trim());
                    continue;
                }
                // IsCompleted is true only once adding has ended and the queue is empty, so every
                // line given is run before the end.
                if (lines.IsCompleted) break;
                PlayerLoop.RunRealTime(Frame, Frame);
            }
            Console.WriteLine("[host] end");
            return 0;
        }

        static void Run(string line)
        {
            // Blank lines and lines starting with # are dropped before the echo.
            if (line.Length == 0 || line.StartsWith("#")) return;
            Console.WriteLine("> " + line);
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Prints a note and returns null for an unknown path; the caller's is-pattern then
            // fails and the command does nothing more.
            GameObject Node()
            {
                var node = Host.FindNode(words[1]);
                if (node == null) Console.WriteLine($"[host] no node {words[1]}");
                return node;
            }
            switch (words[0])
            {
                case "wait":
                    PlayerLoop.RunRealTime(float.Parse(words[1], CultureInfo.InvariantCulture), Frame);
                    break;
                case "tap":
                    if (Node() is GameObject tapped) TouchInput.Tap(tapped);
                    break;
                case "link":
                    if (Node() is GameObject text && !TouchInput.TapLink(text, words[2])) Console.WriteLine($"[host] {TouchInput.LastRefusal}");
                    break;
                case "press":
                    if (Node() is GameObject pressed) TouchInput.Press(pressed);
                    break;
                case "release":
                    if (Node() is GameObject released) TouchInput.Release(released);
                    break;
                case "drag":
                    // With exactly three words, the third is a target path for DragTo; unlike
                    // words[1], it is looked up without the missing-node message.
                    if (Node() is GameObject dragged && !(words.Length == 3
                        ? TouchInput.DragTo(dragged, Host.FindNode(words[2]))
                        : TouchInput.Drag(dragged, float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture))))
                        Console.WriteLine($"[host] {TouchInput.LastRefusal}");
                    break;
                case "type":
                    // The text is rejoined with single spaces, since RemoveEmptyEntries has
                    // already merged runs of spaces.
                    if (Node() is GameObject field) TouchInput.Type(field, string.Join(" ", words.Skip(2)));
                    break;
                case "screen":
                    PrintScreen();
                    break;
                case "pause":
                    PlayerLoop.SetPaused(true);
                    break;
                case "resume":
                    PlayerLoop.SetPaused(false);
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    Console.WriteLine($"[host] unknown command {words[0]}");
                    break;
            }
            // Every command, unknown ones included, ends with a zero-length step.
            PlayerLoop.Step(0f);
        }

        /// <summary>Every active object, indented by depth, with what it shows.</summary>
        static void PrintScreen()
        {
            foreach (var root in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null))
                Print(root, 0);
        }

        static void Print(Transform t, int depth)
        {
            // An inactive object hides its whole subtree, children included.
            if (!t.gameObject.activeInHierarchy) return;
            var shown = TouchInput.Describe(t.gameObject);
            Console.WriteLine(new string(' ', depth * 2) + t.name + (shown == null ? "" : "  " + shown));
            foreach (Transform child in t) Print(child, depth + 1);
        }
    }
}
