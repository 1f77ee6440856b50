/*
 * Drives the lamp brightness panel through the World test harness: the player walks near a powered
 * pendant, opens the panel by using it, moves the slider and applies. The tests then read back the
 * drawn widgets, the input block, the hover text and the light intensity. The refusal cases cover
 * distance, wards, an owner that never answers and stray replies, and a theory pins the bare
 * CanAdjust rule. PoweredPendant places a turbine and a pendant at 10 and waits three seconds, so
 * the pendant is lit before each test uses it.
 */
using Jotunn.Managers;
using UnityEngine;
using Xunit;

namespace PowerElec.Tests
{
    public class PanelTests
    {
        private const string Refused = "label: Cannot adjust this lamp. Check distance and ward access.";

        private static GameObject PoweredPendant(World world)
        {
            world.Turbine();
            GameObject pendant = world.Place("PowerElec_Pendant", 10);
            World.Wait(3);
            return pendant;
        }

        [Fact]
        public void Panel_AppliesBrightnessThroughTheOwnerForEveryone()
        {
            using var world = new World();
            GameObject pendant = PoweredPendant(world);
            World.Walk(8);
            Assert.True(World.Use(pendant));
            Engine.Frame(.1f);
            // The drawn text is the whole panel in order, so any change of wording or layout must
            // be made here too.
            Assert.Equal("label: LAMP BRIGHTNESS\nlabel: Pendant Lamp\nlabel: Brightness: 60%\nslider: 60 (20 to 100)\nlabel: 20%\nlabel: 100%\n"
                + "label: Apply saves this lamp for everyone.\nbutton: Cancel\nbutton: Apply", World.Drawn);
            // While the panel is open it blocks game input, and closing it must release the block.
            Assert.True(GUIManager.InputBlocked);
            GUI.Slide(85);
            World.Click("Apply");
            World.Wait(1);
            Assert.Equal("", World.Drawn);
            Assert.False(GUIManager.InputBlocked);
            Assert.Contains("Brightness: 85%", World.Hover(pendant));
            // 85 percent at 0.06 per percent gives intensity 5.1.
            Assert.Equal(5.1f, World.Lamp(pendant).intensity, 4);
        }

        [Fact]
        public void Panel_RefusesFromAfarAndClosesOnDistanceEscapeOrCancel()
        {
            using var world = new World();
            GameObject pendant = PoweredPendant(world), heater = world.Place("PowerElec_Heater", 12);
            World.Walk(16);
            // From 16 the pendant is out of reach and the panel does not open.
            Assert.False(World.Use(pendant));
            World.Walk(14);
            // The heater has no brightness setting, so it never opens the panel.
            Assert.False(World.Use(heater));
            Assert.True(World.Use(pendant));
            World.Walk(14.8f);
            GUI.Slide(90);
            World.Click("Apply");
            // At 14.8 the panel is still open, but Apply is refused and the stored percent stays
            // 60.
            Assert.Contains(Refused, World.Drawn);
            Assert.Equal(60, pendant.GetComponent<LampSettings>().Percent);
            World.Walk(15.1f);
            // Going on to 15.1 closes the panel by itself and frees input.
            Assert.Equal(("", false), (World.Drawn, GUIManager.InputBlocked));
            World.Walk(12);
            Assert.True(World.Use(pendant));
            Input.Press(KeyCode.Escape);
            World.Wait(.2f);
            Assert.Equal(("", false), (World.Drawn, GUIManager.InputBlocked));
            Assert.True(World.Use(pendant));
            World.Click("Cancel");
            Assert.Equal(("", false), (World.Drawn, GUIManager.InputBlocked));
        }

        [Fact]
        public void Wards_RefuseWhoIsNeitherCreatorNorPermitted()
        {
            using var world = new World();
            GameObject pendant = PoweredPendant(world);
            World.Walk(8);
            long player = World.Player.GetPlayerID();
            Vector3 lamp = pendant.transform.position;
            PrivateArea ward = GameWorld.Ward(lamp, 5);
            // The ward around the lamp neither belongs to the player nor permits them, so use is
            // refused.
            Assert.False(World.Use(pendant));
            Assert.False(WardAccess.Allowed(lamp, player));
            // A point 20 away lies outside the radius-5 ward.
            Assert.True(WardAccess.Allowed(lamp + new Vector3(20, 0, 0), player));
            ward.AddPermitted(player);
            Assert.True(WardAccess.Allowed(lamp, player));
            Assert.True(World.Use(pendant));
            Assert.False(WardAccess.Allowed(lamp, 77));
            GameWorld.Ward(lamp, 5).GetComponent<Piece>().SetCreator(77);
            // Being the creator of a ward at the lamp is enough, without being on its permitted
            // list.
            Assert.True(WardAccess.Allowed(lamp, 77));
            PrivateArea other = GameWorld.Ward(lamp + new Vector3(30, 0, 0), 5);
            Assert.False(WardAccess.Allowed(lamp + new Vector3(30, 0, 0), player));
            other.SetEnabled(false);
            // A disabled ward no longer restricts access.
            Assert.True(WardAccess.Allowed(lamp + new Vector3(30, 0, 0), player));
        }

        [Fact]
        public void Apply_ToAnAbsentOwner_ShowsNoReplyAfterSixSeconds()
        {
            using var world = new World();
            GameObject pendant = PoweredPendant(world);
            pendant.GetComponent<ZNetView>().GetZDO().SetOwner(42);
            World.Walk(8);
            Assert.True(World.Use(pendant));
            World.Click("Apply");
            // While the owner is asked, Apply turns into a disabled Saving... button.
            Assert.Contains("button: Saving... (disabled)", World.Drawn);
            World.Wait(5);
            Assert.Contains("label: Saving...", World.Drawn);
            World.Wait(1.5f);
            // The timeout falls between 5 and 6.5 seconds; the test name puts it at six.
            Assert.Contains("label: No reply from the lamp owner. Please try again.", World.Drawn);
        }

        [Fact]
        public void Reply_ForAnotherLampOrWhenNotWaiting_IsDropped()
        {
            using var world = new World();
            GameObject pendant = PoweredPendant(world), other = world.Place("PowerElec_WallLamp", 11);
            World.Walk(8);
            Assert.True(World.Use(pendant));
            // Neither reply counts: the first names another lamp, and the second comes though
            // Apply was never clicked, so the panel keeps 60 percent and its input block.
            LampSettingsUI.Reply(other.GetComponent<LampSettings>(), 90, true);
            LampSettingsUI.Reply(pendant.GetComponent<LampSettings>(), 90, true);
            Engine.Frame(.1f);
            Assert.Contains("label: Brightness: 60%", World.Drawn);
            Assert.True(GUIManager.InputBlocked);
        }

        /// <summary>
        /// The first row is allowed; each later row breaks one condition: actor 0, a sender other
        /// than the owner, distance 4.6, a NaN distance, a dead actor, and percent 19 below the
        /// floor of 20.
        /// </summary>
        [Theory]
        [InlineData(1L, 5L, 5L, 2f, true, 50, true)]
        [InlineData(0L, 5L, 5L, 2f, true, 50, false)]
        [InlineData(1L, 5L, 6L, 2f, true, 50, false)]
        [InlineData(1L, 5L, 5L, 4.6f, true, 50, false)]
        [InlineData(1L, 5L, 5L, float.NaN, true, 50, false)]
        [InlineData(1L, 5L, 5L, 2f, false, 50, false)]
        [InlineData(1L, 5L, 5L, 2f, true, 19, false)]
        public void CanAdjust_OnlyTheActorsOwnerAliveNearWithAValidPercent(long actor, long owner, long sender, float distance, bool alive, int percent, bool allowed)
            => Assert.Equal(allowed, LampPolicy.CanAdjust(actor, owner, sender, distance, alive, percent));
    }
}
