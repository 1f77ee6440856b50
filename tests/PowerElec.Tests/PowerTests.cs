/*
 * Covers power from wind turbines to appliances: turbine sampling and hover text, lamps and
 * heaters switching with the supply, the config settings, stale owner data, and the bare
 * PowerRules checks for range, freshness, output and write rights. The live tests run in the World
 * harness and move time with World.Wait, while the rule tests call PowerRules with snapshots built
 * by Source at a fixed time.
 */
using System;
using UnityEngine;
using Xunit;

namespace PowerElec.Tests
{
    public class PowerTests
    {
        /// <summary>
        /// Times are tick counts; Now is 1000 seconds, so samples 8 or 9 seconds older still stay
        /// well above zero.
        /// </summary>
        private const long Second = TimeSpan.TicksPerSecond, Now = 1000 * Second;
        /// <summary>
        /// Builds a valid snapshot with output 0.5 sampled at Now; the CanSupply calls below ask
        /// from the origin, so x is the distance to the source.
        /// </summary>
        private static SupplySnapshot Source(float x, float output = .5f, long updated = Now) =>
            new SupplySnapshot { Valid = true, X = x, Output = output, Updated = updated };

        [Fact]
        public void Turbine_OwnerSamplesWindIntoItsHoverText()
        {
            using var world = new World();
            GameObject turbine = world.Place("PowerElec_WindTurbine", 0);
            Assert.Contains("Output: waiting for wind data", World.Hover(turbine));
            EnvMan.instance.SetWindIntensity(.8f);
            World.Wait(3);
            // Wind 0.8 reads as 78 percent output, and the supply range shows the default 60 m.
            Assert.Equal("Wind Turbine\nOutput: 78%\nSupply range: 60 m", World.Hover(turbine));
            turbine.GetComponent<ZNetView>().GetZDO().SetOwner(42);
            EnvMan.instance.SetWindIntensity(.4f);
            World.Wait(3);
            // With owner 42 this client no longer samples, so the old 78 percent stays while
            // fresh, and after nine seconds in all it counts as stale.
            Assert.Contains("Output: 78%", World.Hover(turbine));
            World.Wait(6);
            Assert.Contains("waiting for wind data", World.Hover(turbine));
        }

        [Fact]
        public void Appliances_RunWhileAFreshSampleInRangeTurns()
        {
            using var world = new World();
            // The wall lamp at 90 lies beyond the default 60 m radius and stays off, while the
            // others are in range.
            GameObject turbine = world.Turbine(), pendant = world.Place("PowerElec_Pendant", 10), blue = world.Place("PowerElec_GardenLamp_Blue", 20, 0, 5),
                wall = world.Place("PowerElec_WallLamp", 90), heater = world.Place("PowerElec_Heater", 0, 0, 6);
            World.Wait(5);
            Assert.Equal((true, 3.6f, 16f), (World.Lit(pendant), World.Lamp(pendant).intensity, World.Lamp(pendant).range));
            Assert.Contains("Pendant Lamp\nOn\nBrightness: 60%", World.Hover(pendant));
            // The blue garden lamp takes the tint colour (0.28, 0.65, 1), the same as
            // LampPolicy.Color(1).
            Assert.Equal((true, .28f, .65f, 1f), (World.Lit(blue), World.Lamp(blue).color.r, World.Lamp(blue).color.g, World.Lamp(blue).color.b));
            Transform heat = heater.transform.Find("PowerElecModel/PoweredHeat");
            Assert.Equal((true, true, 6f), (World.Lit(heater), heat.gameObject.activeSelf, heat.GetComponent<SphereCollider>().radius));
            Assert.False(World.Lit(wall));
            Assert.Contains("Off", World.Hover(wall));
            EnvMan.instance.SetWindIntensity(0f);
            World.Wait(3);
            // No wind means no supply, so every appliance and the heat zone go off.
            Assert.False(World.Lit(pendant) || World.Lit(blue) || World.Lit(heater) || heat.gameObject.activeSelf);
            EnvMan.instance.SetWindIntensity(.8f);
            World.Wait(3);
            Assert.True(World.Lit(pendant));
            UnityEngine.Object.Destroy(turbine);
            World.Wait(2);
            // Destroying the turbine removes the supply within two seconds.
            Assert.False(World.Lit(pendant));
        }

        [Fact]
        public void Settings_SetRadiusMinimumHeatAndLampReach()
        {
            // Radius 100 brings the wall lamp at 90 into range, the range multiplier doubles its
            // reach to 28, and the heat zone shrinks to radius 3.
            using var world = new World(config: "[Electricity]\nDistributionRadius = 100\nMinimumOutput = 0.5\nHeaterRadius = 3\n[Lighting]\nLampRangeMultiplier = 2\n");
            world.Turbine();
            GameObject wall = world.Place("PowerElec_WallLamp", 90), heater = world.Place("PowerElec_Heater", 5);
            World.Wait(4);
            Assert.Equal((true, 28f), (World.Lit(wall), World.Lamp(wall).range));
            Assert.Equal(3f, heater.transform.Find("PowerElecModel/PoweredHeat").GetComponent<SphereCollider>().radius);
            EnvMan.instance.SetWindIntensity(.5f);
            World.Wait(3);
            // At wind 0.5 the output no longer beats the 0.5 minimum, which must be exceeded
            // strictly, as the 0.02 case in CanSupply shows.
            Assert.False(World.Lit(wall));
        }

        [Fact]
        public void Appliance_WhoseOwnerStopsWriting_TurnsOffWhenItsFlagGoesStale()
        {
            using var world = new World();
            world.Turbine();
            GameObject pendant = world.Place("PowerElec_Pendant", 10);
            World.Wait(3);
            Assert.True(World.Lit(pendant));
            pendant.GetComponent<ZNetView>().GetZDO().SetOwner(42);
            // The lit flag holds while it is fresh, then goes stale within 10 seconds of the last
            // write and the pendant turns off.
            World.Wait(6);
            Assert.True(World.Lit(pendant));
            World.Wait(4);
            Assert.False(World.Lit(pendant));
        }

        [Fact]
        public void Supplies_NeedsALoadedFreshTurbineInRange()
        {
            using var world = new World();
            GameObject turbine = world.Turbine();
            World.Wait(2);
            long now = PowerElecPlugin.Now;
            // Distance counts height too: 59 straight up is still inside the 60 m radius.
            Assert.True(WindGenerator.Supplies(new Vector3(0, 59, 0), now));
            Assert.False(WindGenerator.Supplies(new Vector3(61, 0, 0), now));
            // Nine seconds later the last sample is stale.
            Assert.False(WindGenerator.Supplies(Vector3.zero, now + 9 * Second));
            turbine.SetActive(false);
            // A deactivated turbine no longer counts as loaded.
            Assert.False(WindGenerator.Supplies(Vector3.zero, now));
        }

        /// <summary>
        /// A zero now or a zero update time is never fresh; the limits, 8 seconds behind and 2
        /// seconds ahead, are both inclusive.
        /// </summary>
        [Theory]
        [InlineData(0L, 1L, false)]
        [InlineData(Now, 0L, false)]
        [InlineData(Now, Now - 8 * Second, true)]
        [InlineData(Now, Now - 9 * Second, false)]
        [InlineData(Now, Now + 2 * Second, true)]
        [InlineData(Now, Now + 3 * Second, false)]
        public void Fresh_AcceptsSamplesUpTo8sOldOr2sAhead(long now, long updated, bool fresh) => Assert.Equal(fresh, PowerRules.Fresh(now, updated));

        [Fact]
        public void CanSupply_RefusesOutOfRangeWeakStaleOrBadNumbers()
        {
            Assert.True(PowerRules.CanSupply(Source(59), 0, 0, 0, 60, .02f, Now));
            Assert.False(PowerRules.CanSupply(Source(61), 0, 0, 0, 60, .02f, Now));
            // An output equal to the minimum is refused, so it must lie strictly above.
            Assert.False(PowerRules.CanSupply(Source(0, .02f), 0, 0, 0, 60, .02f, Now));
            // An output above 1 is refused outright rather than clamped.
            Assert.False(PowerRules.CanSupply(Source(0, 1.2f), 0, 0, 0, 60, .02f, Now));
            Assert.False(PowerRules.CanSupply(Source(0, .5f, Now - 10 * Second), 0, 0, 0, 60, .02f, Now));
            // Valid is left false, so an otherwise good snapshot is refused.
            Assert.False(PowerRules.CanSupply(new SupplySnapshot { Output = .5f, Updated = Now }, 0, 0, 0, 60, .02f, Now));
            // A NaN consumer coordinate, an infinite radius or a minimum above 1 are each refused.
            Assert.False(PowerRules.CanSupply(Source(0), 0, float.NaN, 0, 60, .02f, Now));
            Assert.False(PowerRules.CanSupply(Source(0), 0, 0, 0, float.PositiveInfinity, .02f, Now));
            Assert.False(PowerRules.CanSupply(Source(0), 0, 0, 0, 60, 1.5f, Now));
            // One source in range is enough even when another one is out of range.
            Assert.True(PowerRules.HasSupply(new[] { Source(90), Source(30) }, 0, 0, 0, 60, .02f, Now));
            Assert.False(PowerRules.ConsumerOn(true, Now, Now - 9 * Second));
            Assert.False(PowerRules.CanWrite(true, false));
        }

        /// <summary>
        /// NaN and infinity both become 0, not 1, and finite values are clamped to the range 0 to
        /// 1.
        /// </summary>
        [Theory]
        [InlineData(float.NaN, 0f)]
        [InlineData(float.PositiveInfinity, 0f)]
        [InlineData(1.3f, 1f)]
        [InlineData(-.2f, 0f)]
        [InlineData(.5f, .5f)]
        public void SanitizeOutput_ClampsToZeroThroughOne(float output, float expected) => Assert.Equal(expected, PowerRules.SanitizeOutput(output));
    }
}
