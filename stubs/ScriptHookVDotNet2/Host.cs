// Stand-in for the game and its script hook: it loads and ticks the scripts, not the real game.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using GTA.Native;

namespace GTA
{
    public static class Host
    {
        static readonly List<Script> scripts = new List<Script>();

        public static void Main()
        {
            Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Run(line);
            }
        }

        /// <summary>Creates every script found in scripts/*.dll under the current folder.</summary>
        public static void Start()
        {
            scripts.Clear();
            foreach (string file in Directory.GetFiles("scripts", "*.dll"))
            {
                foreach (Type type in Assembly.LoadFrom(file).GetTypes())
                {
                    if (type.IsSubclassOf(typeof(Script)) && !type.IsAbstract)
                    {
                        scripts.Add((Script)Activator.CreateInstance(type));
                    }
                }
            }
        }

        /// <summary>Each line is one frame: "DAY HOUR MINUTE" sets the clock, a key name presses
        /// that key; then every script is ticked. A *_THIS_FRAME value lasts that frame alone.</summary>
        public static void Run(string line)
        {
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            int day, hour, minute;
            Keys key;
            if (words.Length == 3 && int.TryParse(words[0], out day) && int.TryParse(words[1], out hour) && int.TryParse(words[2], out minute))
            {
                Function.Values[Hash.GET_CLOCK_DAY_OF_WEEK] = day;
                Function.Values[Hash.GET_CLOCK_HOURS] = hour;
                Function.Values[Hash.GET_CLOCK_MINUTES] = minute;
            }
            else if (words.Length == 1 && Enum.TryParse(words[0], true, out key))
            {
                scripts.ForEach(script => script.Press(key));
            }
            else if (words.Length > 0)
            {
                Console.WriteLine("error: not DAY HOUR MINUTE nor a key name: " + line);
            }
            foreach (Hash hash in Enum.GetValues(typeof(Hash)))
            {
                if (hash.ToString().EndsWith("_THIS_FRAME")) { Function.Values.Remove(hash); }
            }
            scripts.ForEach(script => script.DoTick());
        }
    }
}
