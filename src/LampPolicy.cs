/*
 * Clamps lamp brightness percentages to the range 20 to 100, converts a legacy float multiplier
 * into such a percent, checks whether a sender may adjust a lamp, and maps a lamp kind to a tint
 * colour or to a scaled intensity and range. AtPercent passes the clamped percent to Resolve as
 * percent / 60, so 60 percent gives the unscaled base preset.
 */
using System;

namespace PowerElec
{
    #region Lamp definitions

    internal struct LampPreset
    {
        internal float Intensity;
        internal float Range;
        internal LampPreset(float intensity, float range) { Intensity = intensity; Range = range; }
    }

    internal struct LampColor
    {
        internal float R, G, B;
        internal LampColor(float r, float g, float b) { R = r; G = g; B = b; }
    }

    internal static class LampPolicy
    {
        internal static int Percent(int value) { return Math.Max(20, Math.Min(100, value)); }

        internal static int FromLegacy(float multiplier)
        {
            // A non-finite or non-positive multiplier falls back to 60, the 1.0 baseline.
            if (float.IsNaN(multiplier) || float.IsInfinity(multiplier) || multiplier <= 0f) return 60;
            // The multiplier is capped at 4, scaled by 60, then clamped: 0.5 gives 30, 2 gives 120
            // and then 100, and 0.1 gives 6 and then 20.
            return Percent((int)Math.Round(Math.Min(4f, multiplier) * 60f));
        }

        internal static bool CanAdjust(long actor, long actorOwner, long sender, float distance, bool alive, int percent)
        {
            // Actor 0 is rejected, the distance must be finite and between 0 and 4.5, and the
            // percent must already lie in the clamped range.
            return actor != 0 && actorOwner == sender && alive && !float.IsNaN(distance) && !float.IsInfinity(distance) && distance >= 0f && distance <= 4.5f && percent >= 20 && percent <= 100;
        }

        // Amber, blue and green lamp tints.
        internal static LampColor Color(int tint)
        {
            // Any tint other than 1 or 2 falls through to amber.
            switch (tint) { case 2: return new LampColor(0.35f, 1.00f, 0.30f); case 1: return new LampColor(0.28f, 0.65f, 1.00f); default: return new LampColor(1.00f, 0.78f, 0.48f); }
        }

        /// <summary>
        /// For example, percent 100 gives brightness 1.667, so kind 0 yields intensity 6.0 and
        /// range 16 times reach.
        /// </summary>
        internal static LampPreset AtPercent(int kind, int percent, float reach) { return Resolve(kind, Percent(percent) / 60f, reach); }

        internal static LampPreset Resolve(int kind, float brightness, float reach)
        {
            if (float.IsNaN(brightness) || float.IsInfinity(brightness) || brightness <= 0f) brightness = 1f;
            if (float.IsNaN(reach) || float.IsInfinity(reach) || reach <= 0f) reach = 1f;
            // Brightness ends up between 0.25 and 4, and reach between 0.5 and 2.
            brightness = Math.Max(0.25f, Math.Min(4f, brightness)); reach = Math.Max(0.5f, Math.Min(2f, reach));
            LampPreset preset;
            switch (kind)
            {
                case 0: preset = new LampPreset(3.6f, 16f); break;
                case 1: preset = new LampPreset(3.0f, 18f); break;
                case 3: preset = new LampPreset(2.4f, 14f); break;
                // Kind 2, and any other unlisted kind, throws.
                default: throw new ArgumentOutOfRangeException("kind", "Room lighting presets do not apply to the heater.");
            }
            return new LampPreset(preset.Intensity * brightness, preset.Range * reach);
        }
    }

    #endregion
}
