// Stand-in for the script hook's GTA.Native namespace: the game's state is a table of native values,
// not the real game.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GTA.Native
{
    /// <summary>The natives that the scripts call.</summary>
    public enum Hash
    {
        GET_CLOCK_MINUTES,
        GET_CLOCK_DAY_OF_WEEK,
        GET_CLOCK_HOURS,
        SET_CREATE_RANDOM_COPS,
        SET_RANDOM_BOATS,
        SET_RANDOM_TRAINS,
        SET_GARBAGE_TRUCKS,
        SET_VEHICLE_POPULATION_BUDGET,
        SET_PED_POPULATION_BUDGET,
        SET_VEHICLE_DENSITY_MULTIPLIER_THIS_FRAME,
        SET_PED_DENSITY_MULTIPLIER_THIS_FRAME,
        SET_PARKED_VEHICLE_DENSITY_MULTIPLIER_THIS_FRAME,
        SET_RANDOM_VEHICLE_DENSITY_MULTIPLIER_THIS_FRAME,
        SET_SCENARIO_PED_DENSITY_MULTIPLIER_THIS_FRAME,
    }

    public static class Function
    {
        /// <summary>The value last set with each native; the host sets the clock here
        /// (GET_CLOCK_DAY_OF_WEEK: 0 = Sunday ... 6 = Saturday).</summary>
        public static readonly Dictionary<Hash, object> Values = new Dictionary<Hash, object>();

        public static T Call<T>(Hash hash)
        {
            object value;
            return Values.TryGetValue(hash, out value) ? (T)value : default(T);
        }

        public static void Call(Hash hash, object value)
        {
            Values[hash] = value;
            Console.WriteLine(hash + " " + Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }
}
