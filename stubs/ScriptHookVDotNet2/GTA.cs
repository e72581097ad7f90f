// Stand-in for the script hook's GTA namespace, so that scripts run outside the game: not the real thing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace GTA
{
    public abstract class Script
    {
        DateTime lastTick = DateTime.MinValue;

        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;

        /// <summary>Milliseconds between two ticks.</summary>
        public int Interval { get; set; }

        internal void Press(Keys key)
        {
            KeyDown?.Invoke(this, new KeyEventArgs(key));
            KeyUp?.Invoke(this, new KeyEventArgs(key));
        }

        /// <summary>Ticks once Interval has passed since the last tick; the frame goes on without it before.</summary>
        internal void DoTick()
        {
            if (DateTime.Now < lastTick.AddMilliseconds(Interval)) { return; }
            lastTick = DateTime.Now;
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ScriptSettings
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Reads an INI file; a missing file gives empty settings.</summary>
        public static ScriptSettings Load(string path)
        {
            ScriptSettings settings = new ScriptSettings();
            path = path.Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(path)) { return settings; }
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (equals > 0)
                {
                    settings.values[section + "]" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
            return settings;
        }

        /// <summary>A missing key, or a value that does not parse as T, gives defaultValue.</summary>
        public T GetValue<T>(string section, string name, T defaultValue)
        {
            string value;
            if (!values.TryGetValue(section + "]" + name, out value)) { return defaultValue; }
            try
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                return defaultValue;
            }
        }
    }

    public static class UI
    {
        public static void Notify(string message)
        {
            Console.WriteLine("[notify] " + message.Replace("\n", " | "));
        }
    }
}
