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
        const string Steady = "[Options]\ntrafficOscillation=false\nrandomRushHour=false\n";

        /// <summary>Writes the settings, starts the host as the game would and types the lines;
        /// returns what was printed.</summary>
        static string Play(string ini, params string[] lines)
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            File.WriteAllText("scripts/MinoVan.ini", ini);
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            Function.Values.Clear();
            Host.Start();
            foreach (string line in lines)
            {
                Host.Run(line);
            }
            return output.ToString();
        }

        static double Value(Hash hash)
        {
            return Convert.ToDouble(Function.Values[hash]);
        }

        static void AssertTraffic(double vehicles, double peds, double parked, int vehBudget, int popBudget)
        {
            Assert.Equal(vehicles, Value(Hash.SET_VEHICLE_DENSITY_MULTIPLIER_THIS_FRAME), 6);
            Assert.Equal(peds, Value(Hash.SET_PED_DENSITY_MULTIPLIER_THIS_FRAME), 6);
            Assert.Equal(parked, Value(Hash.SET_PARKED_VEHICLE_DENSITY_MULTIPLIER_THIS_FRAME), 6);
            Assert.Equal(vehBudget, Function.Values[Hash.SET_VEHICLE_POPULATION_BUDGET]);
            Assert.Equal(popBudget, Function.Values[Hash.SET_PED_POPULATION_BUDGET]);
        }

        [Fact]
        public void TrafficIsSetOnceAnHourFromDayAndHour()
        {
            Play(Steady, "5 21 0");
            AssertTraffic(1.1, 1.0, 0.7, 2, 2);
            Assert.Equal(true, Function.Values[Hash.SET_CREATE_RANDOM_COPS]);
            Function.Values.Remove(Hash.SET_VEHICLE_DENSITY_MULTIPLIER_THIS_FRAME);
            Host.Run("5 21 30");
            Assert.False(Function.Values.ContainsKey(Hash.SET_VEHICLE_DENSITY_MULTIPLIER_THIS_FRAME));
        }
    }
}
