/*
 * Scales the game's vehicle, pedestrian and parked-car density by in-game weekday and hour, using
 * options read once from an ini file at construction. Each tick reads the clock, and
 * has_time_changed compares the day and hour with the last pair it saw. On a change,
 * changeTrafficMode rebuilds three densities and two population budgets from a day base, work-hour
 * and night-out adjustments, an optional random rush hour and a small random jitter. The results
 * live in fields that OnTick applies again every frame until the next hour change.
 */
using GTA;
using GTA.Native;
using System;
using System.Windows.Forms;


namespace MinoVan
{
    public class TrafficManager : Script
    {
        ScriptSettings config;
        Random r = new Random();

        bool debug;
        int minute;
        int day;
        /// <summary>
        /// Starting at -1 makes the first tick differ from the stored day, so densities are
        /// computed at once rather than staying at zero.
        /// </summary>
        int dayold = -1;
        int hour;
        int hourold;

        /// <summary>
        /// Densities and budgets are rebuilt by changeTrafficMode and read by OnTick every frame;
        /// they stay zero until the first time change.
        /// </summary>
        double vehDensity = 0;
        double pedDensity = 0;
        double parkDensity = 0;
        int vehBudget = 0;
        int popBudget = 0;

        bool trafficOscillation;
        double oscillator;

        int randomRushHourDuration;
        bool randomRushHour;
        int randomRushHourPerc;
        /// <summary>
        /// Holds the clock minute at which the last random rush hour was rolled in; -1 means none
        /// yet.
        /// </summary>
        int lastrandomrush = -1;

        bool is_garbage_day = false;
        bool is_garbage_hour = false;
        int garbageCollectingDay;
        int garbageCollectingHour;

        bool is_week_day = false;

        bool is_nightout_day = false;

        bool superdebug;
        
        /// <summary>
        /// Traces the branches taken in one changeTrafficMode call and is shown only with
        /// superdebug.
        /// </summary>
        string output;

        public TrafficManager()
        {
            config = ScriptSettings.Load("scripts\\MinoVan.ini");
            Tick += OnTick;
            KeyDown += OnKeyDown;
            KeyUp += OnKeyUp;
            // OnTick runs every frame, as the density multipliers below last one frame.
            Interval = 0;
            // General settings
            debug = config.GetValue("Settings", "debug", false);
            superdebug = config.GetValue("Supersettings", "superdebug", false);
            // Rushhour
            randomRushHour = config.GetValue("Options", "randomRushHour", true);
            // Gives the percent chance per hour change, compared against randomizer() in
            // changeTrafficMode.
            randomRushHourPerc = config.GetValue("Options", "randomRushHourPerc", 5);
            randomRushHourDuration = config.GetValue("Options", "randomRushHourDuration", 30);
            // Oscillation
            trafficOscillation = config.GetValue("Options", "trafficOscillation", true);
            // Garbage days
            garbageCollectingDay = config.GetValue("Options", "garbageCollectingDay", 1);
            // Garbage trucks run only when both of these match the clock, day in the same
            // numbering as the day switch and hour as the clock hour.
            garbageCollectingHour = config.GetValue("Options", "garbageCollectingHour", 6);

            // Other
            if (superdebug) { UI.Notify("MinoVan.dll loaded."); }
        }

        private void OnTick(object sender, EventArgs e)
        {
            minute = Function.Call<int>(Hash.GET_CLOCK_MINUTES);
            day = Function.Call<int>(Hash.GET_CLOCK_DAY_OF_WEEK);
            hour = Function.Call<int>(Hash.GET_CLOCK_HOURS);

            // Traffic values are recalculated only when the day or hour differs from the last
            // call; ticks within the same hour only set the per-frame multipliers again.
            if (has_time_changed(day, hour))
            {
                changeTrafficMode(day, hour);
            }
            // These multipliers last one frame, so they are set again on every tick.
            Function.Call(Hash.SET_VEHICLE_DENSITY_MULTIPLIER_THIS_FRAME, vehDensity);
            Function.Call(Hash.SET_PED_DENSITY_MULTIPLIER_THIS_FRAME, pedDensity);
            Function.Call(Hash.SET_PARKED_VEHICLE_DENSITY_MULTIPLIER_THIS_FRAME, parkDensity);
            Function.Call(Hash.SET_RANDOM_VEHICLE_DENSITY_MULTIPLIER_THIS_FRAME, 1.0);
            Function.Call(Hash.SET_SCENARIO_PED_DENSITY_MULTIPLIER_THIS_FRAME, 1.0);

        }

        /// <summary>
        /// This has a side effect: it stores the pair as the new reference, so it returns true once
        /// per change and a second call with the same pair returns false. Either field differing
        /// counts, e.g. 23:00 Monday to 00:00 Tuesday changes both.
        /// </summary>
        public bool has_time_changed(int day, int hour)
        {
            if (day != dayold || hour != hourold)
            {
                if (superdebug) { UI.Notify("Time has changed!"); }
                dayold = day;
                hourold = hour;
                return true;
            }
            else
            {
                return false;
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Only this debug check reacts to keys.
            if (e.KeyCode == Keys.H && superdebug)
            {
                UI.Notify("funge funge");
            }
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Everything is rebuilt from zero each time, so no adjustment carries over between hours.
        /// Steps run in a fixed order: day base, work-hour adjustment, night-out adjustment, random
        /// rush override, jitter, clamp, then native calls.
        /// </summary>
        public void changeTrafficMode(int day, int hour)
        {
            output = "";
            // Reset values
            vehDensity = 0;
            pedDensity = 0;
            parkDensity = 0;
            vehBudget = 0;
            popBudget = 0;

            is_week_day = false;
            is_nightout_day = false;
            is_garbage_day = false;
            is_garbage_hour = false;

            // Set garbage day if time is correct
            if (garbageCollectingDay == day)
            {
                is_garbage_day = true;
                output += "garbage day set; ";
            }
            if (garbageCollectingHour == hour)
            {
                is_garbage_hour = true;
                output += "garbage hour set; ";
            }

            // Set base values for days
            switch (day)
            {
                    // SUNDAY
                case 0:
                    vehDensity += 0.1;
                    pedDensity += 0.1;
                    parkDensity += 1;
                    // Every case in this switch sets both budgets, so afterwards they are 1 on
                    // Sunday or 3 otherwise, never the 0 they were reset to.
                    vehBudget = 1;
                    popBudget = 1;
                    output += "sunday; ";
                    break;

                    // FRIDAY
                case 5:
                    // Friday is flagged as both a week day and a night-out day, so its work-hour
                    // and evening adjustments stack. For example, at 21:00 vehDensity is 0.5 + 0.2
                    // + 0.4 = 1.1 before jitter, and nothing caps it at 1.
                    is_nightout_day = true;
                    is_week_day = true;
                    vehDensity += 0.5;
                    pedDensity += 0.5;
                    parkDensity += 0.3;
                    vehBudget = 3;
                    popBudget = 3;
                    output += "friday; ";
                    break;

                    // SATURDAY
                case 6:
                    // Saturday is not a week day, so only the evening hours below change its base;
                    // Sunday takes neither adjustment.
                    is_nightout_day = true;
                    vehDensity += 0.3;
                    pedDensity += 0.3;
                    parkDensity += 0.5;
                    vehBudget = 3;
                    popBudget = 3;
                    output += "saturday; ";
                    break;

                    // NORMAL WEEK DAYS
                default:
                    is_week_day = true;
                    vehDensity += 0.5;
                    pedDensity += 0.5;
                    parkDensity += 0.3;
                    vehBudget = 3;
                    popBudget = 3;
                    output += "normal week day; ";
                    break;
            }

            // Work related hours (weekdays only)
            if (is_week_day)
            {
                // These adjustments add to the day base. For example, a weekday at 02:00 gives
                // vehDensity 0.5 - 0.4 = 0.1 and parkDensity 0.3 + 0.5 = 0.8, with budgets dropped
                // to 1. The peak-hour cases raise only vehicles and leave pedDensity at 0.5.
                switch (hour)
                {
                    case 1:
                    case 2:
                    case 3:
                        vehDensity -= 0.4;
                        pedDensity -= 0.4;
                        parkDensity += 0.5;
                        vehBudget = 1;
                        popBudget = 1;
                        output += "hour 1-2-3; ";
                        break;
                    case 4:
                    case 5:
                    case 6:
                        vehDensity -= 0.3;
                        pedDensity -= 0.3;
                        parkDensity += 0.4;
                        vehBudget = 1;
                        popBudget = 1;
                        output += "hour 4-5-6; ";
                        break;
                    case 7:
                    case 8:
                    case 9:
                    case 17:
                    case 18:
                    case 19:
                        vehDensity += 0.5;
                        vehBudget = 3;
                        popBudget = 3;
                        output += "hour 7-8-9/17-18-19; ";
                        break;
                    default:
                        vehDensity += 0.2;
                        vehBudget = 2;
                        popBudget = 2;
                        output += "default hour; ";
                        break;
                }
            }
            
            // Nightout day
            if (is_nightout_day)
            {
                output += "nightout day; ";
                // Hour 0 here is midnight at the start of Friday or Saturday itself. On Friday it
                // stacks with the weekday default hour, giving vehDensity 0.5 + 0.2 - 0.2 = 0.5.
                switch (hour)
                {
                    case 20:
                        vehDensity += 0.2;
                        pedDensity += 0.4;
                        parkDensity += 0.2;
                        break;
                    case 21:
                    case 22:
                        vehDensity += 0.4;
                        pedDensity += 0.5;
                        parkDensity += 0.4;
                        break;
                    case 23:
                        vehDensity += 0.3;
                        pedDensity += 0.2;
                        parkDensity += 0.5;
                        break;
                    case 0:
                        vehDensity -= 0.2;
                        pedDensity -= 0.5;
                        parkDensity += 0.5;
                        break;
                    default:
                        break;
                }
            }

            // Sometimes it's rushhour
            if (randomRushHour)
            {
                // randomizer() yields 1 to 99, so this fires when the roll is at most
                // randomRushHourPerc; with the default 5 that is 5 of 99 outcomes, about 5%. It is
                // rolled once per hour change and holds until the next one.
                if (!(randomRushHourPerc < randomizer()))
                {
                    // Assignment, not addition, discards the day and hour values while the budgets
                    // keep theirs. Jitter below still moves each density to 0.8, 0.9 or 1.0.
                    vehDensity = 0.9;
                    pedDensity = 0.9;
                    parkDensity = 0.9;
                    lastrandomrush = minute;
                    if (debug) { UI.Notify("~r~Random rush hour kicked in!"); }
                }
            }

            // Make it a bit natural by using an oscillator in +/- 0.1
            if (trafficOscillation)
            {
                // Each density draws its own offset, so the three vary independently.
                oscillator = oscillatorValue();
                vehDensity += oscillator;
                oscillator = oscillatorValue();
                pedDensity += oscillator;
                oscillator = oscillatorValue();
                parkDensity += oscillator;
            }


            // Only the lower end is clamped. For example, a weekday 02:00 pedDensity of about 0.1
            // minus a 0.1 jitter can land at or just below zero and is set to 0.
            if (        vehDensity <= 0) { vehDensity = 0; }
            if (        pedDensity <= 0) { pedDensity = 0; }
            if (       parkDensity <= 0) { parkDensity = 0; }


            // These population switches are sent only on recalculation, once per hour change, not
            // every frame.
            Function.Call(Hash.SET_CREATE_RANDOM_COPS, true);
            Function.Call(Hash.SET_RANDOM_BOATS, true);
            Function.Call(Hash.SET_RANDOM_TRAINS, true);
            // Trucks are enabled for the one hour when both the configured day and hour match, and
            // disabled on every other recalculation.
            Function.Call(Hash.SET_GARBAGE_TRUCKS, (is_garbage_day && is_garbage_hour)); 
            Function.Call(Hash.SET_VEHICLE_POPULATION_BUDGET, vehBudget); // budget value between 1 and 3
            Function.Call(Hash.SET_PED_POPULATION_BUDGET, popBudget); // budget value between 1 and 3


            if (debug) { UI.Notify("Changed traffic mode with following values: \nVehicle density: " + vehDensity 
                                                                         + "\nPed density: " + pedDensity 
                                                                         + "\nParked density: " + parkDensity 
                                                                         + "\nBudgets: " + vehBudget + ", " + popBudget); 
                        }

            if (superdebug) { UI.Notify(output); }

        }

        private double oscillatorValue()
        {
            // Next excludes its upper bound, so this returns -1, 0 or 1 times 0.1: -0.1, 0 or 0.1.
            return r.Next(-1, 2) * 0.1;
        }

        private int randomizer()
        {
            // The upper bound is exclusive, so results run from 1 to 99.
            return r.Next(1, 100);
        }
    }
}
