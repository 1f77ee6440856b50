/*
 * Registers English texts for the plugin's $pe_ tokens with Jotunn's localization, so the hammer
 * and each turbine, heater and lamp piece get a display name and a description, and hover texts
 * get their labels. The dictionary is built on every call and handed over whole. AddTranslations
 * is private, so only the plugin class can call it, and it must run before any of these tokens is
 * shown.
 */
using System.Collections.Generic;
using Jotunn.Managers;

namespace PowerElec
{
    public sealed partial class PowerElecPlugin
    {
        /// <summary>
        /// English texts for every $pe_ token the hammer, the pieces and the hover texts use. Keys
        /// are given without the leading $.
        /// </summary>
        private static void AddTranslations()
        {
            // Keys have no leading $, so "$pe_on" in a hover text shows as On. Each key may appear
            // only once, because the collection initializer calls Dictionary.Add, and a repeated
            // key throws ArgumentException when this method runs.
            var english = new Dictionary<string, string>
            {
                { "pe_hammer", "Electrical Hammer" },
                { "pe_hammer_desc", "An electrician's hammer for building wind turbines, lamps and heaters." },
                { "pe_turbine", "Wind Turbine" },
                { "pe_turbine_desc", "Turns wind into power for lamps and heaters in range." },
                { "pe_heater", "Smokeless Heater" },
                { "pe_heater_desc", "Warms its surroundings while powered. No fuel, no smoke." },
                { "pe_pendant", "Pendant Lamp" },
                { "pe_pendant_desc", "A hanging lantern, lit while a turbine in range turns." },
                { "pe_pendant_blue", "Blue Pendant Lamp" },
                { "pe_pendant_blue_desc", "A hanging lantern with a blue glow, lit while a turbine in range turns." },
                { "pe_pendant_green", "Green Pendant Lamp" },
                { "pe_pendant_green_desc", "A hanging lantern with a green glow, lit while a turbine in range turns." },
                { "pe_garden", "Garden Lamp" },
                { "pe_garden_desc", "A lantern on a post, lit while a turbine in range turns." },
                { "pe_garden_blue", "Blue Garden Lamp" },
                { "pe_garden_blue_desc", "A lantern on a post with a blue glow, lit while a turbine in range turns." },
                { "pe_garden_green", "Green Garden Lamp" },
                { "pe_garden_green_desc", "A lantern on a post with a green glow, lit while a turbine in range turns." },
                { "pe_wall", "Wall Lamp" },
                { "pe_wall_desc", "A lantern on a wall bracket, lit while a turbine in range turns." },
                { "pe_wall_blue", "Blue Wall Lamp" },
                { "pe_wall_blue_desc", "A lantern on a wall bracket with a blue glow, lit while a turbine in range turns." },
                { "pe_wall_green", "Green Wall Lamp" },
                { "pe_wall_green_desc", "A lantern on a wall bracket with a green glow, lit while a turbine in range turns." },
                { "pe_output", "Output" },
                { "pe_range", "Supply range" },
                { "pe_wait", "waiting for wind data" },
                { "pe_on", "On" },
                { "pe_off", "Off" },
                { "pe_brightness", "Brightness" },
                { "pe_adjust", "Adjust brightness" },
            };
            // Every text is filed under the English language. A token with no entry here stays on
            // screen as its raw $ form.
            LocalizationManager.Instance.GetLocalization().AddTranslation("English", english);
        }
    }
}
