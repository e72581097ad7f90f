/*
 * Runs the traffic script through the stub host and checks what it leaves in Function.Values and
 * what it prints. Each test writes an INI into scripts/, restarts the host so the scripts are
 * created anew, then feeds clock lines or key names, one frame per line. Function.Values, the
 * console writer, the current folder and the INI file are process-wide, which is why test
 * parallelization is switched off.
 */
using GTA;
using GTA.Native;
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MinoVan.Tests
{
    public class TrafficManagerTests
    {
        /// <summary>
        /// Turns both random options off so densities come out exact; DayAndHourRules later leaves
        /// trafficOscillation unset and checks only within AssertNear's band.
        /// </summary>
        const string Steady = "[Options]\ntrafficOscillation=false\nrandomRushHour=false\n";

        /// <summary>Writes the settings, starts the host as the game would and types the lines;
        /// returns what was printed.</summary>
        static string Play(string ini, params string[] lines)
        {
            // Host.Start and the INI path are relative, so both must resolve beside the test
            // binaries.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            File.WriteAllText("scripts/MinoVan.ini", ini);
            StringWriter output = new StringWriter();
            // Captures UI.Notify lines and the line Function.Call prints for every native set.
            Console.SetOut(output);
            // Host.Start clears the script list but not this table, so a value left by an earlier
            // test could otherwise satisfy an assertion.
            Function.Values.Clear();
            Host.Start();
            foreach (string line in lines)
            {
                // Host.Run clears every *_THIS_FRAME entry before ticking, so a density is present
                // afterwards only if the script set it in that frame.
                Host.Run(line);
            }
            return output.ToString();
        }

        static double Value(Hash hash)
        {
            // A missing key throws here; absence is checked with ContainsKey instead.
            return Convert.ToDouble(Function.Values[hash]);
        }

        static void AssertTraffic(double vehicles, double peds, double parked, int vehBudget, int popBudget)
        {
            Assert.Equal(vehicles, Value(Hash.SET_VEHICLE_DENSITY_MULTIPLIER_THIS_FRAME), 6);
            Assert.Equal(peds, Value(Hash.SET_PED_DENSITY_MULTIPLIER_THIS_FRAME), 6);
            Assert.Equal(parked, Value(Hash.SET_PARKED_VEHICLE_DENSITY_MULTIPLIER_THIS_FRAME), 6);
            // Compared as boxed objects, so the budget must have been stored as an int for this to
            // pass.
            Assert.Equal(vehBudget, Function.Values[Hash.SET_VEHICLE_POPULATION_BUDGET]);
            Assert.Equal(popBudget, Function.Values[Hash.SET_PED_POPULATION_BUDGET]);
        }

        [Fact]
        public void TrafficIsSetOnceAnHourFromDayAndHourAndItsDensitiesEveryFrame()
        {
            // Day 5 is Friday, so this is Friday 21:00.
            Play(Steady, "5 21 0");
            AssertTraffic(1.1, 1.0, 0.7, 2, 2);
            Assert.Equal(true, Function.Values[Hash.SET_CREATE_RANDOM_COPS]);
            // Same hour at 21:30: the budget must not come back, while the per-frame densities are
            // set again.
            Function.Values.Remove(Hash.SET_VEHICLE_POPULATION_BUDGET);
            Host.Run("5 21 30");
            Assert.False(Function.Values.ContainsKey(Hash.SET_VEHICLE_POPULATION_BUDGET));
            Assert.Equal(1.1, Value(Hash.SET_VEHICLE_DENSITY_MULTIPLIER_THIS_FRAME), 6);
            Assert.Equal(1.0, Value(Hash.SET_SCENARIO_PED_DENSITY_MULTIPLIER_THIS_FRAME), 6);
        }

        [Fact]
        public void MissingKeysTakeDefaultsAndSetKeysAreUsed()
        {
            // An empty INI leaves every key at its default and shows no notification.
            string output = Play("", "1 6 0");
            Assert.Equal(true, Function.Values[Hash.SET_GARBAGE_TRUCKS]);
            Assert.DoesNotContain("[notify]", output);
            // Tuesday 03:00, with superdebug on and random rush hour off.
            output = Play("[Supersettings]\nsuperdebug=true\n[Options]\nrandomRushHour=false\nrandomRushHourPerc=99\n", "2 3 0");
            Assert.Contains("[notify] MinoVan.dll loaded.", output);
            Assert.True(Value(Hash.SET_VEHICLE_DENSITY_MULTIPLIER_THIS_FRAME) < 0.5);
        }

        [Fact]
        public void RandomRushHourFollowsItsPercentage()
        {
            Play("[Options]\ntrafficOscillation=false\nrandomRushHourPerc=99\n", "2 3 0");
            AssertTraffic(0.9, 0.9, 0.9, 1, 1);
            // Same clock, so only the percentage differs between the two runs.
            Play("[Options]\ntrafficOscillation=false\nrandomRushHourPerc=0\n", "2 3 0");
            AssertTraffic(0.1, 0.1, 0.8, 1, 1);
        }

        [Fact]
        public void GarbageTrucksRunOnlyOnTheirDayAndHour()
        {
            string ini = Steady + "garbageCollectingDay=3\ngarbageCollectingHour=8\n";
            Play(ini, "3 8 0");
            Assert.Equal(true, Function.Values[Hash.SET_GARBAGE_TRUCKS]);
            Play(ini, "3 9 0");
            Assert.Equal(false, Function.Values[Hash.SET_GARBAGE_TRUCKS]);
            Play(ini, "4 8 0");
            Assert.Equal(false, Function.Values[Hash.SET_GARBAGE_TRUCKS]);
        }

        [Fact]
        public void DebugNotifiesValuesAndSuperdebugTheTraceAndKeyH()
        {
            // The key press reaches KeyDown and KeyUp before that frame's scripts tick.
            string output = Play(Steady + "[Settings]\ndebug=true\n", "5 21 0", "H");
            Assert.Contains("Vehicle density: 1.1", output);
            Assert.DoesNotContain("funge funge", output);
            output = Play(Steady + "[Supersettings]\nsuperdebug=true\n", "5 21 0", "H");
            Assert.Contains("[notify] Time has changed!", output);
            Assert.Contains("[notify] friday; default hour; nightout day;", output);
            Assert.Contains("[notify] funge funge", output);
            Assert.DoesNotContain("Vehicle density", output);
        }

        [Theory]
        [InlineData(2, 3, 0.1, 0.1, 0.8, 1, 1)] // week-day hour block replaces the day's budgets
        [InlineData(1, 8, 1.0, 0.5, 0.3, 3, 3)] // commute
        [InlineData(6, 21, 0.7, 0.8, 0.9, 3, 3)] // Saturday: night-out modifiers only
        [InlineData(6, 0, 0.1, 0.0, 1.0, 3, 3)] // Saturday's first hour: ped density raised to 0
        [InlineData(0, 21, 0.1, 0.1, 1.0, 1, 1)] // Sunday: neither
        public void DayAndHourRules(int day, int hour, double vehicles, double peds, double parked, int vehBudget, int popBudget)
        {
            string clock = day + " " + hour + " 0";
            Play(Steady, clock);
            AssertTraffic(vehicles, peds, parked, vehBudget, popBudget);
            // Oscillation may move each density, so every run only has to stay near the steady
            // value; for peds 0.0 the allowed range is 0 to 0.1000001.
            for (int i = 0; i < 10; i++)
            {
                Play("[Options]\nrandomRushHour=false\n", clock);
                AssertNear(vehicles, Value(Hash.SET_VEHICLE_DENSITY_MULTIPLIER_THIS_FRAME));
                AssertNear(peds, Value(Hash.SET_PED_DENSITY_MULTIPLIER_THIS_FRAME));
                AssertNear(parked, Value(Hash.SET_PARKED_VEHICLE_DENSITY_MULTIPLIER_THIS_FRAME));
            }
        }

        /// <summary>Oscillation moves a density by at most 0.1 and never below 0.</summary>
        static void AssertNear(double steady, double oscillated)
        {
            // The extra 0.0000001 absorbs floating-point rounding, such as 0.8 + 0.1; the lower
            // bound is clamped at 0.
            Assert.InRange(oscillated, Math.Max(0, steady - 0.1000001), steady + 0.1000001);
        }
    }
}
