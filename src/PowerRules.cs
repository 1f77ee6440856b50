/*
 * Decides from plain numbers whether a timestamp is fresh, who may write power data, and whether a
 * turbine snapshot powers a point. To power a point, the output must be finite and above the
 * minimum, and the point must lie within a 3D sphere of the given range.
 */
using System;
using System.Collections.Generic;

namespace PowerElec
{
    /// <summary>Pure authority and distribution rules. No Unity or network operations.</summary>
    internal static class PowerRules
    {
        internal const double FreshSeconds = 8.0;

        internal static bool Finite(float v) { return !float.IsNaN(v) && !float.IsInfinity(v); }

        /// <summary>
        /// Converts the tick difference to seconds; data counts as fresh from 2 seconds ahead to 8
        /// seconds old. For example, data written 8.5 seconds ago is stale, and a time of 0 or less
        /// is always stale.
        /// </summary>
        internal static bool Fresh(long now, long updated)
        {
            if (now <= 0 || updated <= 0) return false;
            double age = ((double)now - (double)updated) / TimeSpan.TicksPerSecond;
            return age >= -2.0 && age <= FreshSeconds;
        }

        internal static bool CanWrite(bool valid, bool owner) { return valid && owner; }

        internal static bool CanSupply(SupplySnapshot source, float x, float y, float z,
            float range, float minimum, long now)
        {
            if (!source.Valid || !Fresh(now, source.Updated) || !Finite(range) || range <= 0f ||
                !Finite(minimum) || minimum < 0f || minimum > 1f || !Finite(source.Output) ||
                source.Output <= minimum || source.Output > 1f || !Finite(source.X) ||
                !Finite(source.Y) || !Finite(source.Z) || !Finite(x) || !Finite(y) || !Finite(z)) return false;
            // Compares squared distances to avoid a square root; with range 60 the limit is 3600,
            // so an offset of 30, 40, 30 gives 3400 and passes.
            double dx = source.X - x, dy = source.Y - y, dz = source.Z - z;
            return dx * dx + dy * dy + dz * dz <= (double)range * range;
        }

        internal static bool HasSupply(IEnumerable<SupplySnapshot> sources, float x, float y, float z, float range, float minimum, long now)
        {
            foreach (SupplySnapshot source in sources)
                if (CanSupply(source, x, y, z, range, minimum, now)) return true;
            return false;
        }

        internal static bool ConsumerOn(bool powered, long now, long updated)
        {
            return powered && Fresh(now, updated);
        }

        internal static float SanitizeOutput(float output)
        {
            if (!Finite(output)) return 0f;
            return Math.Max(0f, Math.Min(1f, output));
        }
    }
}
