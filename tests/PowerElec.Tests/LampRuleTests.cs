/*
 * Pins the lamp rules: percent clamping, migration of the old brightness multiplier, presets per
 * lamp kind, tint colours, the list of tinted variants and how colouring swaps materials. Kinds
 * and tints are passed as plain integers.
 */
using System;
using System.Linq;
using PowerElec.Art;
using Xunit;

namespace PowerElec.Tests
{
    public class LampRuleTests
    {
        [Theory]
        [InlineData(10, 20)]
        [InlineData(55, 55)]
        [InlineData(150, 100)]
        public void Percent_IsClampedTo20Through100(int value, int expected) => Assert.Equal(expected, LampPolicy.Percent(value));

        /// <summary>
        /// A valid multiplier scales the default 60 percent and is then clamped: 1.5 gives 90, 10
        /// gives 600 cut to 100, 0.25 gives 15 raised to 20, while NaN and negatives fall back to
        /// 60.
        /// </summary>
        [Theory]
        [InlineData(1.5f, 90)]
        [InlineData(float.NaN, 60)]
        [InlineData(-1f, 60)]
        [InlineData(10f, 100)]
        [InlineData(.25f, 20)]
        public void FromLegacy_MapsOldMultiplierToPercent(float multiplier, int expected) => Assert.Equal(expected, LampPolicy.FromLegacy(multiplier));

        [Fact]
        public void Presets_ScaleByKindBrightnessAndReach()
        {
            LampPreset pendant = LampPolicy.AtPercent(0, 60, 1f), garden = LampPolicy.AtPercent(1, 100, 2f), wall = LampPolicy.Resolve(3, float.NaN, 5f);
            // The pendant at 60 percent gives intensity 3.6, that is 0.06 per percent; PanelTests
            // expects the same slope, with 85 percent giving 5.1.
            Assert.Equal((3.6f, 16f), (pendant.Intensity, pendant.Range));
            Assert.Equal(5f, garden.Intensity, 3);
            Assert.Equal(36f, garden.Range);
            // Resolve with a NaN legacy value falls back to 60 percent for the wall lamp.
            Assert.Equal((2.4f, 28f), (wall.Intensity, wall.Range));
            // Kind 2 has no lamp preset and must throw.
            Assert.Throws<ArgumentOutOfRangeException>(() => LampPolicy.AtPercent(2, 60, 1f));
            Assert.Equal((.28f, .65f, 1f), (LampPolicy.Color(1).R, LampPolicy.Color(1).G, LampPolicy.Color(1).B));
            Assert.Equal(1f, LampPolicy.Color(2).G);
            // Tint 7 is still expected to give a colour, with red at 1, rather than to throw.
            Assert.Equal(1f, LampPolicy.Color(7).R);
        }

        [Fact]
        public void Variants_ListSixTintedLampsWithTheirItems()
        {
            LampVariant[] variants = LampVariants.Added();
            Assert.Equal(new[] { "PowerElec_Pendant_Blue", "PowerElec_GardenLamp_Blue", "PowerElec_WallLamp_Blue", "PowerElec_Pendant_Green",
                "PowerElec_GardenLamp_Green", "PowerElec_WallLamp_Green" }, variants.Select(v => v.Name));
            // Blue variants use GreydwarfEye and green ones Guck as their colour item, next to the
            // base item of the lamp kind.
            Assert.Equal(("pe_garden_blue", "RoundLog", "GreydwarfEye"), (variants[1].Token, variants[1].BaseItem, variants[1].ColorItem));
            Assert.Equal(("pe_wall_green", "Wood", "Guck"), (variants[5].Token, variants[5].BaseItem, variants[5].ColorItem));
            Assert.Equal("pe_heater", LampVariants.Token(2, 0));
        }

        [Fact]
        public void Colorize_SwapsAmberAndGlowForTheTintAndLeavesHeaters()
        {
            Surface[] Colored(Plan plan, int tint) => LampVariants.Colorize(plan, tint).Batches.Select(b => b.Material).ToArray();
            // Tint 1 swaps amber and glow for their blue materials, while iron and copper stay and
            // the batch order is kept.
            Assert.Equal(new[] { Surface.Iron, Surface.Copper, Surface.BlueCore, Surface.BlueGlow }, Colored(Designs.Pendant(), 1));
            Assert.Equal(new[] { Surface.Iron, Surface.Copper, Surface.GreenCore, Surface.GreenGlow }, Colored(Designs.Pendant(), 2));
            Assert.Equal(Designs.Pendant().Batches.Select(b => b.Material), Colored(Designs.Pendant(), 0));
            // The heater keeps its Amber material under any tint.
            Assert.Contains(Surface.Amber, Colored(Designs.Heater(), 1));
            // Tint 3 is not a known tint, so colouring throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => Colored(Designs.Wall(), 3));
        }
    }
}
