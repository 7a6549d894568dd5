// Does the engine's part of starting a component: creates a GameObject with the named component
// and runs frames, taking commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        private const string Usage = "commands: screen | click <button text> | type <field number> <text> | wait <frames> | quit";

        /// <summary>
        /// Returns 2 when the argument is missing or names no MonoBehaviour type, and 0 on quit or
        /// when standard input ends.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Host <ComponentName>");
                return 2;
            }
            // The first MonoBehaviour type whose short or full name matches wins, so a short name
            // shared by two types picks whichever the assemblies list first.
            var type = new[] { "Assembly-CSharp", "Norvelia" }
                .Select(Assembly.Load)
                .SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => (t.Name == args[0] || t.FullName == args[0]) && typeof(MonoBehaviour).IsAssignableFrom(t));
            if (type == null)
            {
                Console.Error.WriteLine("no component named " + args[0]);
                return 2;
            }

            Frames.Boot();
            new GameObject(type.Name).AddComponent(type);
            Console.WriteLine("Started " + type.FullName + "; " + Usage);

            // Console.ReadLine blocks, so a background thread feeds lines in here and the frame
            // loop never waits on input; end of input marks the collection complete.
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            int waitFrames = 0;
            while (true)
            {
                // No command is taken while a wait counts down, so later lines queue up; each pass
                // runs at most one command, then steps one frame.
                if (waitFrames == 0 && lines.TryTake(out var line))
                {
                    var command = line.Trim();
                    var word = command.Split(' ')[0].ToLowerInvariant();
                    // Everything after the first word and its space, trimmed: "click  Play Now"
                    // gives word "click" and rest "Play Now".
                    var rest = command.Length > word.Length ? command.Substring(word.Length + 1).Trim() : "";
                    switch (word)
                    {
                        case "":
                            break;
                        case "quit":
                            Frames.Quit();
                            return 0;
                        case "wait":
                            // A failed parse sets waitFrames to 0, so a bare "wait" does nothing;
                            // "wait 3" lets three frames run before the next command.
                            int.TryParse(rest, out waitFrames);
                            break;
                        case "screen":
                            Console.Write(GUI.Print());
                            break;
                        case "click":
                            if (!GUI.Click(rest))
                            {
                                Console.WriteLine("no button \"" + rest + "\" on the screen");
                            }
                            break;
                        case "type":
                            // The text keeps its inner spaces: "type 2 my name" puts "my name"
                            // into field 2.
                            var parts = rest.Split(' ', 2);
                            if (parts.Length < 1 || !int.TryParse(parts[0], out int field) || !GUI.Type(field, parts.Length > 1 ? parts[1] : ""))
                            {
                                Console.WriteLine("no field " + parts[0] + " on the screen");
                            }
                            break;
                        default:
                            Console.WriteLine(Usage);
                            break;
                    }
                }
                else if (waitFrames == 0 && lines.IsCompleted)
                {
                    // Input has ended, every queued line has run and no wait is pending, so the
                    // host quits as if told to.
                    Frames.Quit();
                    return 0;
                }
                // A frame runs on every pass, so the component keeps updating while input is idle.
                Frames.Step();
                if (waitFrames > 0)
                {
                    waitFrames--;
                }
                Thread.Sleep(15);
            }
        }
    }
}
