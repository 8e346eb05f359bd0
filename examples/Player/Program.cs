using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace GamePlayer
{
    /// <summary>
    /// Runs the game: `--server URL` (the game server, default http://127.0.0.1:8642), `--data DIR` (the
    /// app's data folder, default ./player-data). Typed lines reach the game as taps and native callbacks:
    /// `send OBJECT METHOD [ARG]`, `show OBJECT`, `wait SECONDS`, `quit`.
    /// </summary>
    public static class Program
    {
        const string Usage = "> send OBJECT METHOD [ARG] | show OBJECT | wait SECONDS | quit";

        // Billing answers unpaid: what only a paid purchase grants cannot be typed. The paid answer and the
        // purchase-succeeded handlers, the purchase listener's grants (gold, the bank's claim, the dog), the
        // gold, bank and dog state behind them, and the Android side's award of missed gem packs.
        static readonly HashSet<string> PaidOnly = new HashSet<string> { "OnPaySuccess", "OnPurchaseSucceeded", "AddGold",
            "set_CurrentGoldTotal", "Claim", "set_Gold", "DebugAddGold", "OnPurchased", "set_HasDog", "AddExMoney" };

        public static int Main(string[] args)
        {
            string server = "http://127.0.0.1:8642";
            string data = Path.GetFullPath("player-data");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--server") server = args[i + 1];
                else if (args[i] == "--data") data = Path.GetFullPath(args[i + 1]);
                else { Console.Error.WriteLine("unknown option " + args[i]); return 2; }
            }
            Directory.CreateDirectory(data);
            Application.persistentDataPath = data;
            Scenes.BuildLoader(server);

            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            while (!UnityEngine.Player.IsQuitting)
            {
                string line;
                if (lines.TryTake(out line, 0))
                {
                    Run(line.Trim());
                }
                else if (lines.IsCompleted)
                {
                    break;
                }
                else
                {
                    UnityEngine.Player.RunFor(0.02f);
                }
            }
            UnityEngine.Player.Quit();
            return 0;
        }

        /// <summary>
        /// Carries out one typed line.
        /// </summary>
        public static void Run(string line)
        {
            var words = line.Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            switch (words[0])
            {
                case "send" when words.Length >= 3:
                    var target = UnityEngine.Player.Find(words[1]);
                    if (target == null) { Console.WriteLine("> no object " + words[1]); return; }
                    if (PaidOnly.Contains(words[2])) { Console.WriteLine("> billing answers only from the Android side"); return; }
                    if (words.Length == 3) target.SendMessage(words[2]);
                    else
                    {
                        object argument;
                        try { argument = Argument(target, words[2], words[3]); }
                        catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException || e is ArgumentException)
                        {
                            Console.WriteLine(Usage);
                            return;
                        }
                        target.SendMessage(words[2], argument);
                    }
                    UnityEngine.Player.Step();
                    break;
                case "show" when words.Length >= 2:
                    Console.WriteLine(Show(words[1]));
                    break;
                case "wait" when words.Length >= 2:
                    UnityEngine.Player.RunFor(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case "quit":
                    UnityEngine.Player.Quit();
                    break;
                default:
                    Console.WriteLine(Usage);
                    break;
            }
        }

        /// <summary>
        /// The object's active state and the texts of its active children: what the screen shows.
        /// </summary>
        public static string Show(string name)
        {
            var target = UnityEngine.Player.Find(name);
            if (target == null) return "> no object " + name;
            var text = new StringBuilder(string.Format("> {0}: {1}", name, target.activeInHierarchy ? "active" : "inactive"));
            foreach (var label in target.GetComponentsInChildren<Text>())
            {
                text.AppendFormat(" | {0}: {1}", label.gameObject.name, label.text);
            }
            return text.ToString();
        }

        /// <summary>
        /// The typed argument as the receiving method takes it (text, a number, a flag or an enum value).
        /// </summary>
        static object Argument(GameObject target, string method, string text)
        {
            foreach (var component in target.GetComponents<Component>())
            {
                var info = component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var parameters = info == null ? null : info.GetParameters();
                if (parameters != null && parameters.Length == 1 && parameters[0].ParameterType != typeof(string))
                {
                    var type = parameters[0].ParameterType;
                    return type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            return text;
        }
    }
}
