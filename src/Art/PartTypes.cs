/*
 * Builds low-poly meshes from plain float vectors. Shapes makes chamfered boxes, lathed profiles
 * and tori as Drafts, where each Face call appends unshared vertices, planar UVs and a triangle
 * fan. Plan places Drafts into batches keyed by group and material through a right, up and forward
 * basis, and can also record colliders. Scale then resizes everything about the origin.
 */
using System.Collections.Generic;

namespace PowerElec.Art
{
    /// <summary>
    /// Unit returns the zero vector for a zero length instead of dividing by zero.
    /// </summary>
    internal struct V
    {
        public float X, Y, Z;
        public V(float x, float y, float z) { X = x; Y = y; Z = z; }
        public static V operator +(V a, V b) { return new V(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static V operator -(V a, V b) { return new V(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static V operator *(V a, float s) { return new V(a.X * s, a.Y * s, a.Z * s); }
        public float Length { get { return (float)System.Math.Sqrt(X * X + Y * Y + Z * Z); } }
        public V Unit { get { float l = Length; return l > 0 ? this * (1 / l) : new V(); } }
        public static V Cross(V a, V b) { return new V(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X); }
    }

    /// <summary>
    /// Triangles holds indices into Vertices three at a time; UV runs parallel to Vertices with Z
    /// unused.
    /// </summary>
    internal sealed class Draft
    {
        public readonly List<V> Vertices = new List<V>();
        public readonly List<int> Triangles = new List<int>();
        public readonly List<V> UV = new List<V>();
        /// <summary>
        /// Adds one convex polygon with its points in order. Fewer than three points throws, since
        /// points[2] is read. Vertices are never shared between faces.
        /// </summary>
        public void Face(params V[] points)
        {
            int offset = Vertices.Count;
            V normal = V.Cross(points[1] - points[0], points[2] - points[0]);
            for (int i = 0; i < points.Length; i++)
            {
                V p = points[i];
                Vertices.Add(p);
                // Picks a planar UV by the normal's dominant axis: Y uses X and Z, X uses Z and Y,
                // otherwise X and Y. Each is doubled, so textures repeat every half unit. Example:
                // normal (0,1,0) maps (0.25, 0, 0.5) to (0.5, 1).
                UV.Add(System.Math.Abs(normal.Y) > System.Math.Abs(normal.X) && System.Math.Abs(normal.Y) > System.Math.Abs(normal.Z) ? new V(p.X * 2f, p.Z * 2f, 0f) : System.Math.Abs(normal.X) > System.Math.Abs(normal.Z) ? new V(p.Z * 2f, p.Y * 2f, 0f) : new V(p.X * 2f, p.Y * 2f, 0f));
            }
            // Fans out from the first point: a quad gives (0,1,2) and (0,2,3).
            for (int i = 1; i < points.Length - 1; i++) { Triangles.Add(offset); Triangles.Add(offset + i); Triangles.Add(offset + i + 1); }
        }
        /// <summary>
        /// Maps each vertex to pos + right*x + up*y + forward*z. UVs are copied unchanged, and
        /// indices are shifted by the vertex count before the append.
        /// </summary>
        public void Append(Draft mesh, V pos, V right, V up, V forward)
        {
            int offset = Vertices.Count;
            foreach (V v in mesh.Vertices) Vertices.Add(pos + right * v.X + up * v.Y + forward * v.Z);
            UV.AddRange(mesh.UV);
            foreach (int t in mesh.Triangles) Triangles.Add(offset + t);
        }
    }
    internal sealed class Batch { public string Group; public Surface Material; public Draft Mesh = new Draft(); }
    internal sealed class HitBox { public V Position; public V Size; public float ZAngle, YAngle; public V Direction; }

    internal sealed class Plan
    {
        public readonly List<Batch> Batches = new List<Batch>();
        public readonly List<HitBox> Colliders = new List<HitBox>();
        public V Yaw = new V(0, 4.6f, 0);
        public V Rotor = new V(0, 0, -0.78f);
        public V Dynamo = new V(0, 0, .36f);
        public V Light;
        public float Radius = 9f, Intensity = 1.4f;
        public bool IsTurbine, IsHeater;
        /// <summary>
        /// Finds or creates the batch for this exact group and material, so repeated pairs merge
        /// into one mesh.
        /// </summary>
        private Batch Get(string group, Surface material)
        {
            foreach (Batch batch in Batches) if (batch.Group == group && batch.Material == material) return batch;
            Batch created = new Batch { Group = group, Material = material }; Batches.Add(created); return created;
        }
        public void Add(Draft mesh, Surface material, V position, string group = "static", float zAngle = 0f, float yAngle = 0f)
        {
            double z = zAngle * System.Math.PI / 180, y = yAngle * System.Math.PI / 180;
            float cz = (float)System.Math.Cos(z), sz = (float)System.Math.Sin(z),
                  cy = (float)System.Math.Cos(y), sy = (float)System.Math.Sin(y);
            // Tilts by zAngle about Z, then yaws by yAngle about Y. Example: zAngle 90 gives right
            // (0,1,0) and up (-1,0,0), so local X points up.
            V right = new V(cz * cy, sz, -cz * sy);
            V up = new V(-sz * cy, cz, sz * sy);
            V forward = new V(sy, 0, cy);
            Get(group, material).Mesh.Append(mesh, position, right, up, forward);
        }
        public void Box(Surface material, V p, V size, string group = "static", float angle = 0f, bool solid = false, float yaw = 0f)
        {
            Add(Shapes.Box(size), material, p, group, angle, yaw);
            if (solid) Colliders.Add(new HitBox { Position = p, Size = size, ZAngle = angle, YAngle = yaw });
        }
        public void Beam(Surface material, V start, V end, float width, string group = "static", bool solid = false)
        {
            V axis = (end - start).Unit;
            // Keeps the helper axis away from the beam direction so the cross products cannot
            // collapse. Beams within about 26 degrees of the Z axis use X instead.
            V reference = System.Math.Abs(axis.Z) < .9f ? new V(0, 0, 1) : new V(1, 0, 0);
            V right = V.Cross(axis, reference).Unit;
            V forward = V.Cross(right, axis).Unit;
            // The box length runs along local Y, which is mapped to axis, and the box is centred
            // at the midpoint. If start equals end, axis is zero and all vertices collapse onto
            // the midpoint.
            Get(group, material).Mesh.Append(Shapes.Box(new V(width, (end - start).Length, width)), (start + end) * .5f, right, axis, forward);
            if (solid) Colliders.Add(new HitBox { Position = (start + end) * .5f, Size = new V(width, (end - start).Length, width), Direction = axis });
        }
        public void Profile(Surface material, V p, int sides, float[] heights, float[] radii, string group = "static", float phase = 0f)
        { Add(Shapes.Profile(sides, heights, radii, phase), material, p, group); }
        public void Disc(Surface material, V p, int sides, float[] depths, float[] radii, string group)
        { Get(group, material).Mesh.Append(Shapes.Profile(sides, depths, radii, 0f), p, new V(1, 0, 0), new V(0, 0, 1), new V(0, -1, 0)); }
        public void Bolt(V p, float radius = .025f, string group = "static")
        { Get(group, Surface.Copper).Mesh.Append(Shapes.Profile(6, new[] { -.008f, .008f }, new[] { radius, radius }, 0f), p, new V(1, 0, 0), new V(0, 0, -1), new V(0, 1, 0)); }
        public void Hoop(V center, float radius, float thickness, bool turn, string group = "static")
        { Draft h = Shapes.Torus(radius, thickness, 10, 5); Get(group, Surface.Iron).Mesh.Append(h, center, turn ? new V(0, 0, 1) : new V(1, 0, 0), new V(0, 1, 0), turn ? new V(-1, 0, 0) : new V(0, 0, 1)); }
        /// <summary>
        /// Scales about the origin. UVs are untouched, so textures stretch with the model.
        /// </summary>
        public void Scale(float s)
        {
            foreach (Batch b in Batches) for (int i = 0; i < b.Mesh.Vertices.Count; i++) b.Mesh.Vertices[i] = b.Mesh.Vertices[i] * s;
            foreach (HitBox c in Colliders) { c.Position = c.Position * s; c.Size = c.Size * s; }
            Light = Light * s;
        }
        public float StaticHeight
        {
            // Only the static group counts. With no static vertices, MinValue minus MaxValue
            // overflows to negative infinity.
            get { float lo = float.MaxValue, hi = float.MinValue; foreach (Batch b in Batches) if (b.Group == "static") foreach (V v in b.Mesh.Vertices) { lo = System.Math.Min(lo, v.Y); hi = System.Math.Max(hi, v.Y); } return hi - lo; }
        }
    }

    internal static class Shapes
    {
        internal static Draft Box(V size)
        {
            // The chamfer is 18% of the smallest half-extent, so a unit cube gets 0.09.
            float hx = size.X * .5f, hy = size.Y * .5f, hz = size.Z * .5f, chamfer = System.Math.Min(hx, System.Math.Min(hy, hz)) * .18f;
            Draft d = new Draft();
            V[][] rings = new V[4][];
            for (int ring = 0; ring < 4; ring++)
            {
                // Rings 0 and 3 are the end caps, inset by the chamfer in X and Z. Rings 1 and 2
                // are full width and sit one chamfer in from the ends.
                float y = ring == 0 ? -hy : ring == 1 ? -hy + chamfer : ring == 2 ? hy - chamfer : hy;
                float x = ring == 0 || ring == 3 ? hx - chamfer : hx;
                float z = ring == 0 || ring == 3 ? hz - chamfer : hz;
                // The corner cut is capped at 35% of the smaller half-width. For a unit cube, ring
                // 0 has x = z = 0.41 and c = min(0.09, 0.1435) = 0.09.
                float c = System.Math.Min(chamfer, System.Math.Min(x, z) * 0.35f);
                rings[ring] = new[] { new V(-x + c, y, -z), new V(x - c, y, -z), new V(x, y, -z + c), new V(x, y, z - c), new V(x - c, y, z), new V(-x + c, y, z), new V(-x, y, z - c), new V(-x, y, -z + c) };
            }
            for (int ring = 0; ring < 3; ring++) for (int i = 0; i < 8; i++)
                {
                    int j = (i + 1) % 8;
                    d.Face(rings[ring][i], rings[ring + 1][i], rings[ring + 1][j], rings[ring][j]);
                }
            // Ring 3 at +hy is reversed so its normal points +Y; ring 0, kept in order, already
            // gives -Y.
            V[] bottom = (V[])rings[3].Clone(); System.Array.Reverse(bottom); d.Face(bottom);
            d.Face(rings[0]);
            return d;
        }
        /// <summary>
        /// Needs at least one height, at least as many radii as heights, and at least three sides;
        /// otherwise indexing or Face throws.
        /// </summary>
        internal static Draft Profile(int sides, float[] heights, float[] radii, float phase)
        {
            Draft d = new Draft();
            V[][] rings = new V[heights.Length][];
            for (int r = 0; r < rings.Length; r++)
            {
                rings[r] = new V[sides];
                for (int i = 0; i < sides; i++)
                {
                    double a = System.Math.PI * 2 * i / sides + phase;
                    rings[r][i] = new V((float)System.Math.Cos(a) * radii[r], heights[r], (float)System.Math.Sin(a) * radii[r]);
                }
            }
            for (int r = 0; r < rings.Length - 1; r++) for (int i = 0; i < sides; i++)
                {
                    int j = (i + 1) % sides;
                    d.Face(rings[r][i], rings[r + 1][i], rings[r + 1][j], rings[r][j]);
                }
            // Ring 0 in angle order faces -Y and the reversed last ring faces +Y, so both caps
            // point outward when heights rise.
            d.Face(rings[0]);
            V[] top = (V[])rings[rings.Length - 1].Clone();
            System.Array.Reverse(top);
            d.Face(top);
            return d;
        }
        internal static Draft Torus(float radius, float tube, int major, int minor)
        {
            Draft d = new Draft();
            System.Func<int, int, V> point = (i, j) =>
            {
                double u = i * 2 * System.Math.PI / major, v = j * 2 * System.Math.PI / minor;
                float r = radius + tube * (float)System.Math.Cos(v);
                return new V(r * (float)System.Math.Cos(u), r * (float)System.Math.Sin(u), tube * (float)System.Math.Sin(v));
            };
            // Index major or minor reaches angle 2π, the same point as index 0, so the loop closes
            // without a modulo. Hoop's 10 x 5 gives 50 quads.
            for (int i = 0; i < major; i++) for (int j = 0; j < minor; j++)
                    d.Face(point(i, j), point(i + 1, j), point(i + 1, j + 1), point(i, j + 1));
            return d;
        }
    }
}
