/*
 * Builds the visuals for the mod's pieces out of primitives and generated meshes. Initialize
 * creates the shared materials from a shader found by name, then in the wood_pole prefab, then as
 * Standard. It must run before any builder, because ArtMaterial takes its shader from the wood
 * material. The lamp, heater and turbine builders fetch a Plan from Designs and pass it through
 * Apply. Apply turns the plan's batches into meshes under a "PowerElecModel" child and adds
 * collider boxes, a room light or heater light, and a heat trigger. In headless mode no materials
 * are created and renderers are added disabled. Icons are decoded from embedded PNG resources and
 * cached, and SetRenderedIcon can replace an icon with a render of the model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using PowerElec.Art;
using UnityEngine;
using UnityEngine.Rendering;

namespace PowerElec
{
    internal static class Models
    {
        /// <summary>
        /// Holds only icons that decoded successfully, so a missing or failing key is looked up
        /// again on every call.
        /// </summary>
        private static readonly Dictionary<string, Sprite> icons = new Dictionary<string, Sprite>();
        /// <summary>
        /// One generated material per Surface, shared by every batch that uses that surface.
        /// </summary>
        private static readonly Dictionary<Surface, Material> artMaterials = new Dictionary<Surface, Material>();

        internal static void Initialize()
        {
            // In headless mode the material fields stay null; Shape and ArtMaterial check Headless
            // before they would use them.
            if (PowerElecPlugin.Headless)
            {
                return;
            }

            Shader shader = Shader.Find("Custom/Piece");
            // The fallback scans the wood_pole prefab's renderer materials for a shader with that
            // name; if several match, the last one wins.
            if (!shader)
            {
                foreach (MeshRenderer renderer in PowerElecPlugin.Prefab("wood_pole").GetComponentsInChildren<MeshRenderer>(true))
                    foreach (Material material in renderer.sharedMaterials)
                        if (material && material.shader && material.shader.name == "Custom/Piece")
                            shader = material.shader;
            }
            if (!shader)
            {
                shader = Shader.Find("Standard");
            }
            if (!shader)
            {
                throw new InvalidOperationException("Opaque model shader missing.");
            }

            wood = Material(shader, "PowerElec_BlackTimber", new Color(0.11f, 0.085f, 0.065f), 0.03f, 0.18f);
            var grainTexture = new Texture2D(32, 128, TextureFormat.RGBA32, false);
            grainTexture.name = "PowerElec_TimberGrain";
            var grainPixels = new Color[32 * 128];
            for (int y = 0; y < 128; ++y)
                for (int x = 0; x < 32; ++x)
                {
                    // The sine across x makes vertical streaks, and the slow sine over y bends
                    // them, so values range from 0.4 to 0.9. The grey then multiplies the dark
                    // timber colour.
                    float v = 0.65f + 0.25f * Mathf.Sin(x * 2.1f + Mathf.Sin(y * 0.08f) * 0.6f);
                    grainPixels[y * 32 + x] = new Color(v, v, v, 1f);
                }
            grainTexture.SetPixels(grainPixels);
            grainTexture.wrapMode = TextureWrapMode.Repeat;
            // Uploads the texture without mipmaps and marks it non-readable, which releases the
            // CPU-side pixel copy.
            grainTexture.Apply(false, true);
            wood.SetTexture("_MainTex", grainTexture);

            iron = Material(shader, "PowerElec_BlackIron", new Color(0.07f, 0.075f, 0.08f), 0.7f, 0.3f);
            copper = Material(shader, "PowerElec_Copper", new Color(0.57f, 0.26f, 0.095f), 0.72f, 0.4f);
            stone = Material(shader, "PowerElec_Stone", new Color(0.2f, 0.2f, 0.19f), 0.05f, 0.1f);
            glow = Material(shader, "PowerElec_Amber", new Color(1f, 0.48f, 0.08f), 0.1f, 0.3f);
            if (glow.HasProperty("_EmissionColor"))
            {
                // Emission components above 1 give an HDR glow; the keyword below is enabled even
                // when the property is absent.
                glow.SetColor("_EmissionColor", new Color(1.8f, 0.65f, 0.09f));
            }
            glow.EnableKeyword("_EMISSION");
        }

        private static Material wood;
        private static Material iron;
        private static Material copper;
        private static Material glow;
        private static Material stone;

        private static Material Material(Shader shader, string name, Color color, float metal, float shine)
        {
            var material = new Material(shader);
            material.name = name;
            material.renderQueue = (int)RenderQueue.Geometry;
            // Clearing the keywords drops any default shader features. The piece-shader options
            // below are then zeroed, so the material renders as a plain opaque surface.
            material.shaderKeywords = new string[0];
            if (material.HasProperty("_MainTex"))
                material.SetTexture("_MainTex", Texture2D.whiteTexture);
            if (material.HasProperty("_Color"))
                material.SetColor("_Color", color);
            // Properties the shader lacks are skipped, so the same setup works with either the
            // piece shader or Standard.
            foreach (string property in new[] { "_Cutoff", "_ValueNoise", "_ValueNoiseVertex", "_AddSnow", "_AddRain", "_TriplanarMap", "_MoveableObject", "_Mode", "_BumpScale" })
                if (material.HasProperty(property)) material.SetFloat(property, 0f);
            if (material.HasProperty("_Metallic")) material.SetFloat("_Metallic", metal);
            if (material.HasProperty("_Glossiness")) material.SetFloat("_Glossiness", shine);
            if (material.HasProperty("_EmissionColor")) material.SetColor("_EmissionColor", Color.black);
            // Blend One/Zero with depth writes on is ordinary opaque rendering.
            if (material.HasProperty("_SrcBlend")) material.SetFloat("_SrcBlend", (float)BlendMode.One);
            if (material.HasProperty("_DstBlend")) material.SetFloat("_DstBlend", (float)BlendMode.Zero);
            if (material.HasProperty("_ZWrite")) material.SetFloat("_ZWrite", 1f);
            return material;
        }

        internal static Sprite Icon(string key, Sprite fallback)
        {
            if (icons.TryGetValue(key, out Sprite sprite))
            {
                return sprite;
            }
            // The resource name is "PowerElec.Icons." + key + ".png". A missing resource returns
            // the fallback without caching anything.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("PowerElec.Icons." + key + ".png"))
            {
                if (stream == null)
                {
                    return fallback;
                }
                // Stream.Read may return fewer bytes than requested, so reading loops until the
                // buffer is full. A zero-length read before that point means the resource is
                // truncated, and the method throws.
                byte[] data = new byte[stream.Length]; int total = 0; while (total < data.Length) { int read = stream.Read(data, total, data.Length - total); if (read == 0) throw new EndOfStreamException("Truncated icon resource: " + key); total += read; }
                var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                texture.name = "PowerElec_Icon_" + key;
                // The (Texture2D, byte[], bool) LoadImage overload is found by reflection, and
                // true marks the texture non-readable after upload. If the overload is missing or
                // decoding fails, the fallback is returned.
                MethodInfo load = typeof(ImageConversion).GetMethod("LoadImage", new[] { typeof(Texture2D), typeof(byte[]), typeof(bool) });
                if (load == null || !(bool)load.Invoke(null, new object[] { texture, data, true }))
                {
                    return fallback;
                }
                // The sprite has a centred pivot and 100 pixels per unit.
                Sprite generated = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
                icons.Add(key, generated);
                return generated;
            }
        }

        #region Native compositions

        private static GameObject Child(Transform parent, string name, Vector3 position)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent, false);
            child.transform.localPosition = position;
            // The child inherits the parent's layer, so it renders and collides on the same layer.
            child.layer = parent.gameObject.layer;
            return child;
        }

        private static GameObject Shape(Transform parent, string name, PrimitiveType type, Vector3 position, Vector3 scale, Material material, bool solid = false)
        {
            GameObject item = GameObject.CreatePrimitive(type);
            item.name = name;
            item.transform.SetParent(parent, false);
            item.transform.localPosition = position;
            item.transform.localScale = scale;
            item.layer = parent.gameObject.layer;
            Collider c = item.GetComponent<Collider>();
            // Colliders are destroyed immediately unless solid is set, so decorative parts never
            // block placement or movement.
            if (!solid && c) UnityEngine.Object.DestroyImmediate(c);
            var r = item.GetComponent<MeshRenderer>();
            // In headless mode the renderer is disabled and no material is assigned, so the null
            // material fields are never touched.
            if (PowerElecPlugin.Headless) { r.enabled = false; return item; }
            r.sharedMaterial = material;
            return item;
        }

        private static GameObject Box(Transform parent, string name, Vector3 position, Vector3 scale, Material material, bool solid = false)
        {
            return Shape(parent, name, PrimitiveType.Cube, position, scale, material, solid);
        }

        private static void Rod(Transform parent, Vector3 start, Vector3 end, float width, Material material)
        {
            // A cube is stretched along Y to the span between the points, centred at their
            // midpoint, and then turned so Y points from start to end. For example, (0,0,0) to
            // (0,0,1) gives length 1 at (0,0,0.5), tilted onto the Z axis.
            GameObject rod = Box(parent, "Metal brace", (start + end) * 0.5f, new Vector3(width, Vector3.Distance(start, end), width), material);
            rod.transform.localRotation = Quaternion.FromToRotation(Vector3.up, end - start);
        }

        internal static void ClearPiece(GameObject go)
        {
            foreach (LODGroup lod in go.GetComponentsInChildren<LODGroup>(true)) UnityEngine.Object.DestroyImmediate(lod);
            // Runs from the last index down to the first, so destroying a child does not shift the
            // indices still to visit.
            for (int i = go.transform.childCount - 1; i >= 0; --i) UnityEngine.Object.DestroyImmediate(go.transform.GetChild(i).gameObject);
            foreach (Collider c in go.GetComponents<Collider>()) UnityEngine.Object.DestroyImmediate(c);
            foreach (Renderer r in go.GetComponents<Renderer>()) UnityEngine.Object.DestroyImmediate(r);
            foreach (MeshFilter f in go.GetComponents<MeshFilter>()) UnityEngine.Object.DestroyImmediate(f);
        }

        internal static void BuildHammer(GameObject item)
        {
            Transform attachment = item.transform.Find("attach");
            if (!attachment) throw new InvalidOperationException("Native hammer attach point missing.");
            // Removes the native visuals under the attach point but keeps its transforms, then
            // hangs the new model there.
            foreach (LODGroup lod in attachment.GetComponentsInChildren<LODGroup>(true)) UnityEngine.Object.DestroyImmediate(lod);
            foreach (Renderer renderer in attachment.GetComponentsInChildren<Renderer>(true)) UnityEngine.Object.DestroyImmediate(renderer);
            foreach (MeshFilter filter in attachment.GetComponentsInChildren<MeshFilter>(true)) UnityEngine.Object.DestroyImmediate(filter);
            Transform model = Child(attachment, "PowerElecHammerModel", Vector3.zero).transform;
            Box(model, "Black timber grip", new Vector3(0f, 0.12f, 0f), new Vector3(0.065f, 0.43f, 0.065f), wood);
            Box(model, "Forged head", new Vector3(0f, 0.39f, 0f), new Vector3(0.3f, 0.15f, 0.13f), iron);
            // Side 0 places a band at x -0.095 and side 1 at +0.095, flanking the head.
            for (int side = 0; side < 2; ++side) Box(model, "Copper head band", new Vector3(side == 0 ? -0.095f : 0.095f, 0.39f, 0f), new Vector3(0.025f, 0.16f, 0.14f), copper);
            Box(model, "Copper pommel", new Vector3(0f, -0.09f, 0f), new Vector3(0.08f, 0.035f, 0.08f), copper);
            // Five wraps at y = 0, 0.046, 0.092, 0.138 and 0.184.
            for (int band = 0; band < 5; ++band)
                Box(model, "Grip wrap", new Vector3(0f, band * 0.046f, 0f), new Vector3(0.071f, 0.012f, 0.071f), iron);
            // The three glowing rods join end to start, forming a zigzag on the head's face at z
            // -0.069.
            Rod(model, new Vector3(0.025f, 0.445f, -0.069f), new Vector3(-0.02f, 0.39f, -0.069f), 0.012f, glow);
            Rod(model, new Vector3(-0.02f, 0.39f, -0.069f), new Vector3(0.018f, 0.39f, -0.069f), 0.012f, glow);
            Rod(model, new Vector3(0.018f, 0.39f, -0.069f), new Vector3(-0.025f, 0.34f, -0.069f), 0.012f, glow);
        }

        private static Vector3 Vec(V v) { return new Vector3(v.X, v.Y, v.Z); }

        private static Material ArtMaterial(Surface surface)
        {
            // Headless callers get null, and ApplyPlan does not assign a material in that mode.
            if (PowerElecPlugin.Headless) return null;
            if (artMaterials.TryGetValue(surface, out Material cached)) return cached;
            // Metallic is 0.65 for copper, 0.5 for iron and 0.02 for every other surface. Results
            // are cached in artMaterials, so the texture below is generated once per surface.
            var material = Material(wood.shader, "PowerElec_" + surface + "_011", Color.white, surface == Surface.Copper ? 0.65f : surface == Surface.Iron ? 0.5f : 0.02f, 0.22f);
            var texture = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            texture.name = "PowerElec_" + surface + "_WornSurface";
            texture.wrapMode = TextureWrapMode.Repeat;
            texture.filterMode = FilterMode.Bilinear;
            var pixels = new Color[64 * 64];
            for (int y = 0; y < 64; ++y) for (int x = 0; x < 64; ++x)
            {
                float[] rgb = ArtPalette.Pixel(surface, x, y);
                // Each texel takes its RGB from ArtPalette.Pixel for that coordinate, with alpha
                // forced to 1.
                pixels[y * 64 + x] = new Color(rgb[0], rgb[1], rgb[2], 1f);
            }
            texture.SetPixels(pixels);
            texture.Apply(false, true);
            material.SetTexture("_MainTex", texture);
            // Only the three glow surfaces get an emission colour and the emission keyword.
            if (surface == Surface.Glow || surface == Surface.BlueGlow || surface == Surface.GreenGlow)
            {
                if (material.HasProperty("_EmissionColor"))
                    material.SetColor("_EmissionColor", surface == Surface.GreenGlow ? new Color(0.45f, 1.5f, 0.25f) : surface == Surface.BlueGlow ? new Color(0.28f, 0.75f, 1.5f) : new Color(1.25f, 0.46f, 0.06f));
                material.EnableKeyword("_EMISSION");
            }
            artMaterials.Add(surface, material);
            return material;
        }

        private static GameObject Apply(GameObject root, Plan plan, int tint = 0)
        {
            // LampVariants.Colorize receives the plan and tint before any mesh is built from it.
            LampVariants.Colorize(plan, tint);
            return ApplyPlan(root, plan, tint);
        }

        private static GameObject ApplyPlan(GameObject root, Plan plan, int tint)
        {
            var model = Child(root.transform, "PowerElecModel", Vector3.zero);
            var glowGroup = Child(model.transform, "PoweredGlow", Vector3.zero);
            // The glow group starts inactive; SetRenderedIcon switches it on only for the length
            // of the render.
            glowGroup.SetActive(false);
            // A batch's Group must be "static" or "glow", or for turbines "yaw", "rotor" or
            // "dynamo"; any other name throws KeyNotFoundException at the lookup below.
            var groups = new Dictionary<string, Transform>(){{"static",model.transform},{"glow",glowGroup.transform}};
            if (plan.IsTurbine)
            {
                var yaw=Child(model.transform,"Yaw",Vec(plan.Yaw));
                groups.Add("yaw",yaw.transform);
                // Rotor and Dynamo are parented under Yaw, so turning Yaw carries both with it.
                groups.Add("rotor",Child(yaw.transform,"Rotor",Vec(plan.Rotor)).transform);
                groups.Add("dynamo",Child(yaw.transform,"Dynamo",Vec(plan.Dynamo)).transform);
            }

            int vertexCount = 0;
            foreach (Batch batch in plan.Batches)
            {
                var go = Child(groups[batch.Group], batch.Material + " mesh", Vector3.zero);
                var vertices = new Vector3[batch.Mesh.Vertices.Count]; var uv = new Vector2[vertices.Length];
                // The UV list is read in parallel with the vertices, so it needs at least as many
                // entries.
                for (int i = 0; i < vertices.Length; ++i) { vertices[i] = Vec(batch.Mesh.Vertices[i]); V p = batch.Mesh.UV[i]; uv[i] = new Vector2(p.X, p.Y); }
                var mesh = new Mesh { name = "PowerElec_" + root.name + "_" + batch.Group + "_" + batch.Material };
                // More than 65535 vertices cannot be addressed by 16-bit indices, so 32-bit
                // indices are set before the triangles are assigned.
                if (vertices.Length > 65535) mesh.indexFormat = IndexFormat.UInt32;
                mesh.vertices = vertices; mesh.uv = uv; mesh.triangles = batch.Mesh.Triangles.ToArray();
                // Normals are computed from the triangles, so vertices shared between faces are
                // smoothed.
                mesh.RecalculateNormals(); mesh.RecalculateBounds();
                go.AddComponent<MeshFilter>().sharedMesh = mesh;
                var renderer = go.AddComponent<MeshRenderer>();
                // Headless builds still get a renderer, but it stays disabled and has no material.
                renderer.enabled = !PowerElecPlugin.Headless;
                if (!PowerElecPlugin.Headless) renderer.sharedMaterial = ArtMaterial(batch.Material);
                vertexCount += vertices.Length;
            }

            int c=0;
            foreach (HitBox box in plan.Colliders)
            {
                var go=Child(model.transform,"Solid support "+(c++),Vec(box.Position));
                // A non-zero Direction turns the box's Y axis onto that direction; otherwise
                // YAngle and ZAngle give the Euler rotation.
                go.transform.localRotation=box.Direction.Length>0f?Quaternion.FromToRotation(Vector3.up,Vec(box.Direction)):Quaternion.Euler(0f,box.YAngle,box.ZAngle);
                go.AddComponent<BoxCollider>().size=Vec(box.Size);
            }

            // Turbines and headless builds get no light objects.
            if (!plan.IsTurbine && !PowerElecPlugin.Headless)
            {
                if (plan.IsHeater)
                {
                    var l=Child(glowGroup.transform,"Warm amber light",Vec(plan.Light)).AddComponent<Light>();
                    l.type=LightType.Point;l.color=new Color(1f,.66f,.32f);l.range=plan.Radius;l.intensity=plan.Intensity;l.shadows=LightShadows.None;
                }
                else
                {
                    // Variant 0 is a pendant, 1 a garden lamp, and anything else 3, the wall lamp;
                    // these match the LampPolicy kinds. The light sits 0.1 below the plan's point,
                    // and wall lamps move it a further 0.12 along -Z.
                    int variant=root.name.StartsWith("PowerElec_Pendant",StringComparison.Ordinal)?0:root.name.StartsWith("PowerElec_GardenLamp",StringComparison.Ordinal)?1:3;
                    var lightObject=Child(model.transform,"PoweredRoomLight",Vec(plan.Light)+new Vector3(0f,-.1f,variant==3?-.12f:0f));
                    // The Light starts disabled on layer 0; RoomLighting is configured with the
                    // variant and tint.
                    lightObject.layer=0;lightObject.AddComponent<Light>().enabled=false;
                    lightObject.AddComponent<RoomLighting>().Configure(variant,tint);
                }
            }

            if (plan.IsHeater)
            {
                // The heat area starts inactive, 0.6 above the model root.
                var area=Child(model.transform,"PoweredHeat",new Vector3(0,.6f,0));area.SetActive(false);
                int layer=LayerMask.NameToLayer("character_trigger");if(layer<0)throw new InvalidOperationException("Native character_trigger layer missing.");
                area.layer=layer;
                // The trigger radius is read from the plugin's HeatRadius setting when the heater
                // is built.
                var trigger=area.AddComponent<SphereCollider>();trigger.isTrigger=true;trigger.radius=PowerElecPlugin.Instance.HeatRadius.Value;
                // The effect is a heat area that applies only to players and carries an empty
                // status effect name.
                var effect=area.AddComponent<EffectArea>();effect.m_type=EffectArea.Type.Heat;effect.m_playerOnly=true;effect.m_statusEffect="";
            }

            PowerElecPlugin.LogModelInfo(root.name + ": " + plan.Batches.Count + " material batches, " + vertexCount + " mesh vertices.");
            return model;
        }

        internal static GameObject BuildTurbine(GameObject root, Windmill native)
        {
            // The native windmill is used only as a template: its tuning values and sounds are
            // copied onto a fresh Windmill on the root.
            var model=Apply(root,Designs.Turbine());var windmill=root.AddComponent<Windmill>();
            // These paths match the names ApplyPlan gives the turbine groups.
            windmill.m_bom=model.transform.Find("Yaw");windmill.m_propeller=model.transform.Find("Yaw/Rotor");windmill.m_grindstone=model.transform.Find("Yaw/Dynamo");
            windmill.m_propellerAOE=Child(model.transform,"Unused native rotor trigger",Vector3.zero);windmill.m_propellerAOE.SetActive(false);
            // The propeller trigger is an inactive placeholder, and the minimum speed of
            // float.MaxValue keeps the rotor-damage threshold out of reach.
            windmill.m_minAOEPropellerSpeed=float.MaxValue;windmill.m_minWindSpeed=native.m_minWindSpeed;
            windmill.m_bomRotationSpeed=native.m_bomRotationSpeed;windmill.m_propellerRotationSpeed=native.m_propellerRotationSpeed;windmill.m_grindstoneRotationSpeed=native.m_grindstoneRotationSpeed;
            windmill.m_minPitch=native.m_minPitch;windmill.m_maxPitch=native.m_maxPitch;windmill.m_maxPitchVel=native.m_maxPitchVel;
            windmill.m_maxVol=native.m_maxVol;windmill.m_maxVolVel=native.m_maxVolVel;windmill.m_audioChangeSpeed=native.m_audioChangeSpeed;
            var sounds=new List<AudioSource>();
            // Each non-null native loop becomes a new looping source 3.5 m up with the same clip,
            // mixing and falloff; null entries are skipped.
            foreach (AudioSource source in native.m_sfxLoops)
            {
                if (!source) continue;
                var sound=Child(model.transform,"Wind ambience",new Vector3(0f,3.5f,0f)).AddComponent<AudioSource>();
                sound.clip=source.clip;sound.loop=true;sound.playOnAwake=true;
                sound.spatialBlend=source.spatialBlend;sound.minDistance=source.minDistance;sound.maxDistance=source.maxDistance;sound.rolloffMode=source.rolloffMode;
                sound.volume=source.volume;sound.pitch=source.pitch;sound.outputAudioMixerGroup=source.outputAudioMixerGroup;
                sounds.Add(sound);
            }
            windmill.m_sfxLoops=sounds.ToArray();
            return model;
        }

        internal static GameObject BuildPendant(GameObject root){ return Apply(root,Designs.Pendant(),0); }
        internal static GameObject BuildWall(GameObject root){ return Apply(root,Designs.Wall(),0); }
        internal static GameObject BuildHeater(GameObject root){ return Apply(root,Designs.Heater(),0); }
        /// <summary>
        /// Kind 1 builds a garden lamp, kind 0 a pendant, and any other kind a wall lamp.
        /// </summary>
        internal static GameObject BuildColored(GameObject root,int kind,int tint){ return kind==1?BuildGarden(root,tint):Apply(root,kind==0?Designs.Pendant():Designs.Wall(),tint); }
        internal static GameObject BuildGarden(GameObject root){ return BuildGarden(root,0); }
        private static GameObject BuildGarden(GameObject root,int tint)
        {
            var vanilla=PowerElecPlugin.Prefab("piece_dvergr_lantern_pole");
            float low=float.MaxValue,high=float.MinValue;
            // Finds the vertical extent of the vanilla lantern pole's rendered meshes in its root
            // space. Each mesh's bounds corners are moved to world space and then into root-local
            // space.
            foreach(MeshFilter filter in vanilla.GetComponentsInChildren<MeshFilter>(true)) if(filter.sharedMesh&&filter.GetComponent<MeshRenderer>())
            {
                Bounds b=filter.sharedMesh.bounds;
                for(int i=0;i<8;++i)
                {
                    // Bits 0, 1 and 2 of i choose the sign on x, y and z; for example, i = 5 gives
                    // (+, -, +), one of the eight corners.
                    Vector3 p=b.center+Vector3.Scale(b.extents,new Vector3((i&1)==0?-1:1,(i&2)==0?-1:1,(i&4)==0?-1:1));
                    float y=vanilla.transform.InverseTransformPoint(filter.transform.TransformPoint(p)).y;
                    low=Mathf.Min(low,y);high=Mathf.Max(high,y);
                }
            }
            // The measured height drives Designs.Garden, so the new lamp matches the vanilla
            // pole's size.
            float height=high-low;var plan=Designs.Garden(height);
            PowerElecPlugin.LogModelInfo("Garden lamp height matched to native piece_dvergr_lantern_pole: "+height.ToString("0.000")+"m.");
            return Apply(root,plan,tint);
        }

        internal static void SetRenderedIcon(GameObject prefab)
        {
            if (PowerElecPlugin.Headless) return;
            try
            {
                var model=prefab.transform.Find("PowerElecModel");if(!model)throw new InvalidOperationException("Piece visual root missing.");
                // The glow group's current state is recorded so the finally block can restore it
                // after rendering.
                var glow=model.Find("PoweredGlow");bool restore=glow&&glow.gameObject.activeSelf;
                try
                {
                    if(glow)glow.gameObject.SetActive(true);
                    // The render includes the glow group, so the icon shows the lamp lit.
                    Sprite icon=Jotunn.Managers.RenderManager.Instance.Render(model.gameObject,Jotunn.Managers.RenderManager.IsometricRotation);
                    if(icon)prefab.GetComponent<Piece>().m_icon=icon;
                }
                finally{if(glow)glow.gameObject.SetActive(restore);}
            }
            catch(Exception e){PowerElecPlugin.LogError("Using embedded icon because native model render failed",e);}
        }
        #endregion
    }
}
