/*
 * Checks the art code that builds piece models: design plans, mesh shapes, face UVs and the
 * generated texture palette. Each test calls the art API directly with fixed inputs and compares
 * counts, extents and materials against known numbers, so a change to any shape or design shows
 * here as a changed count or height. The tests share no state.
 */
using System;
using System.Linq;
using PowerElec.Art;
using Xunit;

namespace PowerElec.Tests
{
    public class ArtTests
    {
        [Fact]
        public void Garden_IsScaledToTheNativeHeightWithinLimits()
        {
            // StaticHeight must follow the requested height to three decimals, and 0.4 and NaN are
            // rejected with a throw rather than clamped.
            Assert.Equal(2.9f, Designs.Garden(2.9f).StaticHeight, 3);
            Assert.Equal(6f, Designs.Garden(6f).StaticHeight, 3);
            Assert.Throws<ArgumentOutOfRangeException>(() => Designs.Garden(.4f));
            Assert.Throws<ArgumentOutOfRangeException>(() => Designs.Garden(float.NaN));
        }

        [Fact]
        public void Designs_GroupTurbinePartsAndSetTheHeaterLight()
        {
            Plan turbine = Designs.Turbine(), heater = Designs.Heater();
            Assert.True(turbine.IsTurbine);
            // Distinct keeps first-appearance order, so the turbine's batches must come in exactly
            // this group order.
            Assert.Equal(new[] { "static", "yaw", "rotor", "dynamo" }, turbine.Batches.Select(b => b.Group).Distinct());
            Assert.Equal((true, 4f, .8f, -.65f), (heater.IsHeater, heater.Radius, heater.Intensity, heater.Light.Z));
            Assert.Contains(heater.Batches, b => b.Group == "glow" && b.Material == Surface.Glow);
        }

        [Fact]
        public void Plan_MergesBatchesAndScalesGeometryButNotTheLightSettings()
        {
            var plan = new Plan();
            // Box takes a centre and a full size, so this box spans y 0 to 2; the final true makes
            // it the only box that adds a collider.
            plan.Box(Surface.Iron, new V(0, 1, 0), new V(1, 2, 1), "static", 0, true);
            // Same surface and default group as the first box, so the two merge into one batch;
            // spanning y 2 to 4, it sets StaticHeight to 4.
            plan.Box(Surface.Iron, new V(0, 3, 0), new V(1, 2, 1));
            // The glow group forms the second batch and is left out of StaticHeight.
            plan.Box(Surface.Iron, new V(0, 0, 0), new V(1, 1, 1), "glow");
            plan.Light = new V(0, 1, 0);
            Assert.Equal(2, plan.Batches.Count);
            Assert.Single(plan.Colliders);
            Assert.Equal(4f, plan.StaticHeight, 4);
            plan.Scale(2f);
            Assert.Equal(8f, plan.StaticHeight, 4);
            // Scaling by 2 moves the collider centre from 1 to 2 and its height from 2 to 4, and
            // the light offset from 1 to 2, while Radius is expected at 9, untouched by the
            // factor.
            Assert.Equal((2f, 4f, 2f, 9f), (plan.Colliders[0].Position.Y, plan.Colliders[0].Size.Y, plan.Light.Y, plan.Radius));
        }

        [Fact]
        public void Shapes_BuildClosedMeshesOfTheGivenSize()
        {
            Draft box = Shapes.Box(new V(1, 2, .5f));
            Assert.Equal((112, 180), (box.Vertices.Count, box.Triangles.Count));
            // The vertex maxima are half the given size, so the box is centred on the origin.
            Assert.Equal((.5f, 1f, .25f), (box.Vertices.Max(v => v.X), box.Vertices.Max(v => v.Y), box.Vertices.Max(v => v.Z)));
            Draft profile = Shapes.Profile(6, new[] { 0f, 1f }, new[] { 1f, .5f }, 0f);
            Assert.Equal(36, profile.Vertices.Count);
            Assert.Equal(1f, profile.Vertices.Max(v => v.X), 4);
            Draft torus = Shapes.Torus(1f, .1f, 10, 5);
            Assert.Equal(200, torus.Vertices.Count);
            // 1.1 is the main radius plus the tube radius.
            Assert.Equal(1.1f, torus.Vertices.Max(v => v.X), 4);
            // Unit of a zero vector must give the zero vector back.
            Assert.Equal(new V(), new V().Unit);
        }

        [Fact]
        public void Draft_ProjectsUVsByFaceNormalAndShiftsAppendedIndices()
        {
            var top = new Draft();
            top.Face(new V(0, 0, 0), new V(0, 0, 1), new V(1, 0, 1));
            // Corner (1,0,1) of a face lying in the y = 0 plane gets UV (2,2), its x and z each
            // doubled.
            Assert.Equal(new V(2, 2, 0), top.UV[2]);
            var side = new Draft();
            side.Face(new V(0, 0, 0), new V(0, 1, 0), new V(0, 1, 1));
            // A face in the x = 0 plane projects on y and z instead, so corner (0,1,1) gets the
            // same UV.
            Assert.Equal(new V(2, 2, 0), side.UV[2]);
            side.Append(top, new V(5, 0, 0), new V(1, 0, 0), new V(0, 1, 0), new V(0, 0, 1));
            // The appended triangle's indices are shifted by the three vertices already present.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, side.Triangles);
            // With unit axes, top's corner (1,0,1) is only moved by the offset (5,0,0).
            Assert.Equal(new V(6, 0, 1), side.Vertices[5]);
        }

        [Fact]
        public void Palette_IsDeterministicInRangeAndTinted()
        {
            foreach (Surface s in Enum.GetValues<Surface>())
                for (int x = 0; x < 64; x += 7) for (int y = 0; y < 64; y += 5)
                {
                    float[] rgb = ArtPalette.Pixel(s, x, y);
                    // Two calls with the same arguments must agree, so the palette may hold no
                    // random state.
                    Assert.Equal(rgb, ArtPalette.Pixel(s, x, y));
                    Assert.All(rgb, c => Assert.InRange(c, 0f, 1f));
                }
            float[] blue = ArtPalette.Pixel(Surface.BlueGlow, 3, 4), green = ArtPalette.Pixel(Surface.GreenCore, 3, 4);
            // Blue glow must order its channels blue over green over red, and green core must have
            // green above both others.
            Assert.True(blue[2] > blue[1] && blue[1] > blue[0]);
            Assert.True(green[1] > green[0] && green[1] > green[2]);
            Assert.NotEqual(ArtPalette.Pixel(Surface.Glow, 3, 4), ArtPalette.Pixel(Surface.Amber, 3, 4));
        }
    }
}
