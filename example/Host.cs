// The host's entry points, for the program and for the tests (which load one world per
// AssemblyLoadContext and call these by reflection).
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Start builds a scene, Frame and the wait command advance it, Command drives input, and Ui
    /// reads the screen back as text.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// One frame at 60 per second, about 0.0167 seconds; wait steps the engine by this.
        /// </summary>
        public const float FrameTime = 1f / 60f;

        /// <summary>Builds the scene that the arguments ask for: server [--port N] or client [--web HOST:PORT].</summary>
        public static bool Start(string[] args)
        {
            // Parse yields an empty role for no arguments or a bad --port, so both return false,
            // as an unknown role does. The scene is handed to Engine.Scene as a builder.
            var settings = Settings.Parse(args);
            if (settings.Role == "server") Engine.Scene(() => Scenes.Server(settings));
            else if (settings.Role == "client") Engine.Scene(() => Scenes.Client(settings));
            else return false;
            return true;
        }

        public static void Frame(float deltaTime)
        {
            Engine.Frame(deltaTime);
        }

        public static void Reset()
        {
            Engine.Reset();
        }

        /// <summary>Runs one device command and returns what it prints.</summary>
        public static string Command(string line)
        {
            // The line splits into at most three parts, so the last keeps its spaces: type
            // Username some text gives the field Username and the text some text.
            var parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return "";
            var arg = parts.Length > 1 ? parts[1] : "";
            switch (parts[0])
            {
                case "click":
                    var button = Find<Button>(arg);
                    // Uses the first component of that type whose object has the name. An unfound
                    // button and a Click that returns false both report no button.
                    return button != null && button.Click() ? "" : "no button " + arg;
                case "type":
                    var input = Find<InputField>(arg);
                    if (input == null) return "no input field " + arg;
                    input.SubmitText(parts.Length > 2 ? parts[2] : "");
                    return "";
                case "key":
                    InputDevice.Tap(Key(arg));
                    return "";
                case "hold":
                    InputDevice.Press(Key(arg));
                    return "";
                case "release":
                    InputDevice.Release(Key(arg));
                    return "";
                case "mouse":
                    // Rejoins the two parts and splits on spaces, so mouse 12.5 30 moves the
                    // pointer to 12.5, 30 in invariant culture. Extra numbers are ignored, and a
                    // lone x throws.
                    var xy = (arg + " " + (parts.Length > 2 ? parts[2] : "")).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    InputDevice.MovePointer(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
                    return "";
                case "wait":
                    // Blocks by wall-clock time while stepping the engine a fixed FrameTime per
                    // loop and sleeping about as long, so wait 0.5 runs at most about 30 frames.
                    var until = DateTime.UtcNow.AddSeconds(double.Parse(arg, CultureInfo.InvariantCulture));
                    while (DateTime.UtcNow < until)
                    {
                        Engine.Frame(FrameTime);
                        Thread.Sleep(TimeSpan.FromSeconds(FrameTime));
                    }
                    return "";
                case "ui":
                    return Ui();
                case "quit":
                    Application.Quit();
                    return "";
                default:
                    return "unknown command " + parts[0];
            }
        }

        private static KeyCode Key(string name)
        {
            // The KeyCode name is case-insensitive, so space gives Space; an unknown name makes
            // Enum.Parse throw.
            return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
        }

        private static T Find<T>(string name) where T : Component
        {
            // When names repeat, the first match found wins.
            return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.name == name);
        }

        /// <summary>The active texts, input fields and dropdowns, by object name.</summary>
        public static string Ui()
        {
            // Texts appear only when non-empty. Input fields always appear, with their text in
            // brackets, such as Username: [abc]. Dropdowns list their options in braces. The
            // trailing newline is trimmed.
            var text = new StringBuilder();
            foreach (var t in UnityEngine.Object.FindObjectsOfType<Text>())
                if (!string.IsNullOrEmpty(t.text)) text.AppendLine(t.name + ": " + t.text);
            foreach (var f in UnityEngine.Object.FindObjectsOfType<InputField>())
                text.AppendLine(f.name + ": [" + f.text + "]");
            foreach (var d in UnityEngine.Object.FindObjectsOfType<Dropdown>())
                text.AppendLine(d.name + ": {" + string.Join(", ", d.options.Select(o => o.text)) + "}");
            return text.ToString().TrimEnd();
        }
    }

    /// <summary>The command line's settings.</summary>
    public class Settings
    {
        public string Role = "";
        public int Port = 7777;
        public string Web = "127.0.0.1:8080";

        public static Settings Parse(string[] args)
        {
            // Arguments after the role are read as flag and value pairs. An unknown flag is
            // skipped with its value, and a final unpaired argument is ignored: server --port 9000
            // gives port 9000.
            var s = new Settings { Role = args.Length > 0 ? args[0] : "" };
            for (var i = 1; i + 1 < args.Length; i += 2)
            {
                // A port that is not a number is a usage error, as a missing role.
                if (args[i] == "--port" && !int.TryParse(args[i + 1], out s.Port)) s.Role = "";
                else if (args[i] == "--web") s.Web = args[i + 1];
            }
            return s;
        }
    }
}
