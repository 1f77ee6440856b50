/*
 * Drives lamp lights and a shared brightness setting. RoomLighting switches a Unity Light and
 * rebuilds its settings from LampPolicy only when brightness or reach changes. LampVariants names
 * the coloured variants and recolours their Plans. LampSettings keeps the percent in the object's
 * ZDO: a client's Request reaches the owner by RPC, and the owner checks LampPolicy and
 * WardAccess, saves, and replies. LampSettingsUI is a single dialog that blocks input while open,
 * waits up to six seconds for that reply, and closes on success, distance, death or Escape.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using PowerElec.Art;

namespace PowerElec
{
    public sealed class RoomLighting : MonoBehaviour
    {
        /// <summary>
        /// Lamp kind and colour index, serialized with the object and passed to LampPolicy.
        /// </summary>
        [SerializeField] private int kind;
        [SerializeField] private int tint;
        private Light lamp;
        /// <summary>
        /// Together with the two cached values below, configured marks that one full setup has run
        /// and records the brightness and reach it used.
        /// </summary>
        private bool configured;
        private bool loggedOn;
        private float lastBrightness;
        private float lastReach;

        /// <summary>
        /// Stores kind and colour, then leaves the Light switched off.
        /// </summary>
        internal void Configure(int value, int color = 0)
        {
            kind = value;
            tint = color;
            SetPowered(false);
        }

        private void Awake()
        {
            lamp = GetComponent<Light>();
            SetPowered(false);
        }

        /// <summary>
        /// Does nothing when no Light is attached. Reach falls back to 1 when there is no plugin
        /// instance.
        /// </summary>
        public void SetPowered(bool powered, int percent = 60)
        {
            if (!lamp)
                lamp = GetComponent<Light>();
            if (!lamp)
                return;

            float brightness = LampPolicy.Percent(percent);
            float reach = PowerElecPlugin.Instance ? PowerElecPlugin.Instance.LampReach.Value : 1f;
            // Runs the full setup only on the first call or when brightness or reach differs from
            // the cache; otherwise only enabled is toggled.
            if (!configured || brightness != lastBrightness || reach != lastReach)
            {
                LampPreset preset = LampPolicy.AtPercent(kind, (int)brightness, reach);
                lamp.type = LightType.Point;
                LampColor palette = LampPolicy.Color(tint);
                lamp.color = new Color(palette.R, palette.G, palette.B);
                lamp.useColorTemperature = false;
                lamp.range = preset.Range;
                lamp.intensity = preset.Intensity;
                // The light renders per-pixel, affects every culling layer and all rendering-layer
                // bits, and is realtime, unbaked and shadowless.
                lamp.renderMode = LightRenderMode.ForcePixel;
                lamp.cullingMask = -1;
                lamp.renderingLayerMask = unchecked((int)0xffffffff);
                lamp.bakingOutput = new LightBakingOutput { isBaked = false, lightmapBakeType = LightmapBakeType.Realtime };
                lamp.shadows = LightShadows.None;
                lamp.bounceIntensity = 1f;
                configured = true;
                lastBrightness = brightness;
                lastReach = reach;
            }

            lamp.enabled = powered;
            // Logs only the first power-on of each component.
            if (powered && !loggedOn)
            {
                loggedOn = true;
                PowerElecPlugin.LogModelInfo("Room lamp kind " + kind + " enabled: intensity=" +
                    lamp.intensity + ", reach=" + lamp.range + "m, mode=" + lamp.renderMode +
                    ", receiverMask=" + lamp.cullingMask +
                    ", renderingLayers=" + lamp.renderingLayerMask);
            }
        }

        /// <summary>
        /// A disabled component always leaves its Light off.
        /// </summary>
        private void OnDisable()
        {
            if (lamp)
                lamp.enabled = false;
        }
    }

    /// <summary>
    /// Per-variant naming and item data: kind 1 uses RoundLog and other kinds Wood; tint 1 uses
    /// GreydwarfEye and other tints Guck.
    /// </summary>
    internal sealed class LampVariant
    {
        internal int Kind;
        internal int Tint;
        internal string Name;
        internal string Token;
        internal string BaseItem;
        internal string ColorItem;
        internal LampVariant(int kind, int tint)
        {
            Kind = kind;
            Tint = tint;
            Name = LampVariants.Name(kind, tint);
            Token = LampVariants.Token(kind, tint);
            BaseItem = kind == 1 ? "RoundLog" : "Wood";
            ColorItem = tint == 1 ? "GreydwarfEye" : "Guck";
        }
    }

    internal static class LampVariants
    {
        /// <summary>
        /// Kinds 0, 1 and 3, each in tint 1 and tint 2, give six variants.
        /// </summary>
        internal static LampVariant[] Added()
        {
            return new[] { new LampVariant(0, 1), new LampVariant(1, 1), new LampVariant(3, 1), new LampVariant(0, 2), new LampVariant(1, 2), new LampVariant(3, 2) };
        }
        /// <summary>
        /// Kind 1 is garden, 0 is pendant, and any other kind is wall lamp; tint 1 adds _Blue and
        /// tint 2 adds _Green. Example: (3, 2) gives PowerElec_WallLamp_Green.
        /// </summary>
        internal static string Name(int kind, int tint)
        {
            string model = kind == 1 ? "PowerElec_GardenLamp" : kind == 0 ? "PowerElec_Pendant" : "PowerElec_WallLamp";
            return model + (tint == 1 ? "_Blue" : tint == 2 ? "_Green" : "");
        }
        /// <summary>
        /// Kinds other than 3, 1 and 0 map to pe_heater. Example: (3, 2) gives pe_wall_green.
        /// </summary>
        internal static string Token(int kind, int tint)
        {
            string model = kind == 3 ? "pe_wall" : kind == 1 ? "pe_garden" : kind == 0 ? "pe_pendant" : "pe_heater";
            return model + (tint == 1 ? "_blue" : tint == 2 ? "_green" : "");
        }
        /// <summary>
        /// Recolours in place and returns the same Plan. Heater, turbine and tint 0 plans pass
        /// through unchanged, and any tint other than 1 or 2 throws ArgumentOutOfRangeException.
        /// </summary>
        internal static Plan Colorize(Plan plan, int tint)
        {
            if (plan.IsHeater || plan.IsTurbine || tint == 0)
                return plan;
            if (tint != 1 && tint != 2)
                throw new ArgumentOutOfRangeException(nameof(tint));

            foreach (Batch batch in plan.Batches)
            {
                // Only Amber and Glow batches change; other materials keep their colour.
                if (batch.Material == Surface.Amber)
                    batch.Material = tint == 1 ? Surface.BlueCore : Surface.GreenCore;
                else if (batch.Material == Surface.Glow)
                    batch.Material = tint == 1 ? Surface.BlueGlow : Surface.GreenGlow;
            }
            return plan;
        }
    }

    public sealed class LampSettings : MonoBehaviour
    {
        /// <summary>
        /// A stored 0 means no brightness has been saved yet.
        /// </summary>
        private const string Key = "pe_lamp_percent_v1";
        private ZNetView view;
        private float nextDefault;
        internal bool Valid => view && view.IsValid();
        internal int Percent
        {
            get
            {
                // The configured default (60 without a plugin) is used when the ZDO holds 0 or the
                // view is invalid. Both results pass through LampPolicy.Percent.
                int initial = PowerElecPlugin.Instance ? PowerElecPlugin.Instance.DefaultLampBrightness.Value : 60;
                int stored = Valid ? view.GetZDO().GetInt(Key, 0) : 0;
                return LampPolicy.Percent(stored == 0 ? initial : stored);
            }
        }
        private void Awake()
        {
            view = GetComponent<ZNetView>();
            if (!Valid) return;
            view.Register<long, int>("pe_lamp_set", RPC_Set);
            view.Register<long, int, bool>("pe_lamp_reply", RPC_Reply);
        }
        private void Update()
        {
            // Once per second, the owner writes the default into an unset ZDO, so clients then
            // read the same saved value rather than their own config.
            if (Time.time < nextDefault) return;
            nextDefault = Time.time + 1f;
            if (Valid && view.IsOwner() && view.GetZDO().GetInt(Key, 0) == 0)
                view.GetZDO().Set(Key, Percent);
        }
        /// <summary>
        /// Opens only for the local player who is alive, not attached, not teleporting, within 4.5
        /// m, and passes PrivateArea.CheckAccess. Returns whether the dialog opened.
        /// </summary>
        internal bool Open(Player player)
        {
            if (!Valid || !player || player != Player.m_localPlayer ||
                player.IsDead() || player.IsTeleporting() || player.IsAttached() ||
                Vector3.Distance(player.transform.position, transform.position) > 4.5f)
                return false;
            if (!PrivateArea.CheckAccess(transform.position, 0f, true, false))
                return false;
            LampSettingsUI.Open(this);
            return true;
        }
        /// <summary>
        /// Only the owner acts on this RPC; the answer comes back through RPC_Reply.
        /// </summary>
        internal void Request(int percent)
        {
            Player player = Player.m_localPlayer;
            if (Valid && player)
                view.InvokeRPC("pe_lamp_set", player.GetPlayerID(), percent);
        }
        /// <summary>
        /// On the owner's side, the actor must exist and pass both LampPolicy.CanAdjust and
        /// WardAccess. The sender always gets a reply: the new percent if allowed, or the current
        /// one if refused.
        /// </summary>
        private void RPC_Set(long sender, long actor, int percent)
        {
            if (!Valid || !view.IsOwner()) return;
            Player player = Player.GetPlayer(actor);
            bool allowed = player && LampPolicy.CanAdjust(actor, player.GetOwner(), sender,
                Vector3.Distance(player.transform.position, transform.position),
                !player.IsDead() && !player.IsTeleporting(), percent) &&
                WardAccess.Allowed(transform.position, actor);
            if (allowed) view.GetZDO().Set(Key, percent);
            view.InvokeRPC(sender, "pe_lamp_reply", actor, allowed ? percent : Percent, allowed);
        }
        private void RPC_Reply(long sender, long actor, int percent, bool allowed)
        {
            Player player = Player.m_localPlayer;
            // Ignores replies that are not from the current owner or not meant for the local
            // player.
            if (!Valid || sender != view.GetZDO().GetOwner() || !player || player.GetPlayerID() != actor)
                return;
            LampSettingsUI.Reply(this, percent, allowed);
        }
        /// <summary>
        /// Closes the dialog if it is showing this lamp.
        /// </summary>
        private void OnDestroy() => LampSettingsUI.CloseFor(this);
    }

    public sealed class LampSettingsUI : MonoBehaviour
    {
        /// <summary>
        /// A single dialog, set by Awake; the static entry points do nothing until one exists.
        /// </summary>
        private static LampSettingsUI instance;
        private LampSettings target;
        private int percent;
        private bool inputHeld;
        private bool waiting;
        private float deadline;
        private string status = "";
        private void Awake() => instance = this;

        /// <summary>
        /// Closes any previous dialog first, so the input block is released before being taken
        /// again.
        /// </summary>
        internal static void Open(LampSettings lamp)
        {
            if (!instance) return;
            instance.Close();
            instance.target = lamp;
            instance.percent = lamp.Percent;
            instance.status = "";
            GUIManager.BlockInput(true);
            instance.inputHeld = true;
        }
        /// <summary>
        /// Releases the input block only if this dialog took it, so repeated closes never release
        /// it twice.
        /// </summary>
        private void Close()
        {
            target = null;
            waiting = false;
            if (inputHeld)
            {
                inputHeld = false;
                GUIManager.BlockInput(false);
            }
        }
        internal static void CloseFor(LampSettings lamp)
        {
            if (instance && instance.target == lamp)
                instance.Close();
        }
        /// <summary>
        /// Acts only on a pending request for the current target. Success closes the dialog;
        /// refusal keeps it open with a message.
        /// </summary>
        internal static void Reply(LampSettings lamp, int value, bool allowed)
        {
            if (!instance || instance.target != lamp || !instance.waiting) return;
            instance.waiting = false;
            if (allowed)
            {
                instance.percent = LampPolicy.Percent(value);
                instance.Close();
            }
            else instance.status = "Cannot adjust this lamp. Check distance and ward access.";
        }
        private void Update()
        {
            if (!target) return;
            Player player = Player.m_localPlayer;
            // The 5 m limit is looser than Open's 4.5 m, leaving half a metre before the dialog
            // closes.
            if (!target.Valid || !player || player.IsDead() || player.IsTeleporting() ||
                Vector3.Distance(player.transform.position, target.transform.position) > 5f ||
                Input.GetKeyDown(KeyCode.Escape))
                Close();
            else if (waiting && Time.unscaledTime > deadline)
            {
                // Apply's six-second deadline has passed without a reply, so the controls are
                // re-enabled.
                waiting = false;
                status = "No reply from the lamp owner. Please try again.";
            }
        }
        private void OnGUI()
        {
            if (!target) return;
            Matrix4x4 oldMatrix = GUI.matrix;
            Color oldColor = GUI.color;
            bool oldEnabled = GUI.enabled;
            // The GUI matrix, colour and enabled state are restored in finally, so later OnGUI
            // drawing is neither scaled nor disabled.
            try
            {
                // Layout uses 1080-line units scaled by screen height and clamped to 0.7 to 1.6. A
                // 720-line screen gives 0.667, which is raised to 0.7, and the panel is centred in
                // scaled space.
                float scale = Mathf.Clamp(Screen.height / 1080f, 0.7f, 1.6f);
                GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one * scale);
                float width = 460f, height = 290f, left = (Screen.width / scale - width) * .5f, top = (Screen.height / scale - height) * .5f;
                GUI.color = new Color(.035f, .045f, .05f, .98f);
                GUI.DrawTexture(new Rect(left, top, width, height), Texture2D.whiteTexture);
                GUI.color = Color.white;
                GUIStyle title = new GUIStyle(GUI.skin.label) { fontSize = 22, fontStyle = FontStyle.Bold };
                title.normal.textColor = new Color(.95f, .76f, .42f);
                GUIStyle body = new GUIStyle(GUI.skin.label) { fontSize = 17, wordWrap = true };
                GUI.Label(new Rect(left + 24, top + 17, width - 40, 32), "LAMP BRIGHTNESS", title);
                ElectricAppliance appliance = target.GetComponent<ElectricAppliance>();
                GUI.Label(new Rect(left + 24, top + 55, width - 40, 28), appliance ? appliance.GetHoverName() : "Power Elec Lamp", body);
                GUI.Label(new Rect(left + 24, top + 90, width - 40, 28), "Brightness: " + percent + "%", body);
                // While a request is pending, the slider and both buttons are disabled.
                GUI.enabled = !waiting;
                // The slider runs from 20 to 100, is rounded to a whole percent, then normalised
                // by LampPolicy.Percent.
                percent = LampPolicy.Percent(Mathf.RoundToInt(GUI.HorizontalSlider(new Rect(left + 30, top + 131, 400, 24), percent, 20f, 100f)));
                GUI.Label(new Rect(left + 24, top + 157, 120, 25), "20%", body);
                GUI.Label(new Rect(left + 376, top + 157, 70, 25), "100%", body);
                GUI.Label(new Rect(left + 24, top + 188, width - 44, 40), status.Length > 0 ? status : "Apply saves this lamp for everyone.", body);
                if (GUI.Button(new Rect(left + 24, top + 241, 196, 30), "Cancel")) Close();
                if (GUI.Button(new Rect(left + 240, top + 241, 196, 30), waiting ? "Saving..." : "Apply"))
                {
                    waiting = true;
                    // Uses unscaled time, so the deadline still runs out when the game's time
                    // scale is changed.
                    deadline = Time.unscaledTime + 6f;
                    status = "Saving...";
                    target.Request(percent);
                }
            }
            finally { GUI.matrix = oldMatrix; GUI.color = oldColor; GUI.enabled = oldEnabled; }
        }
        private void OnDisable() => Close();
        /// <summary>
        /// Releases any input block; the static instance is cleared only if it is this one.
        /// </summary>
        private void OnDestroy()
        {
            Close();
            if (instance == this) instance = null;
        }
    }

    internal static class WardAccess
    {
        /// <summary>
        /// PrivateArea's non-public ward list and checks are read by reflection. If any lookup
        /// fails, Allowed refuses every request.
        /// </summary>
        private static readonly BindingFlags Flags = BindingFlags.Instance | BindingFlags.NonPublic;
        private static readonly FieldInfo Areas = typeof(PrivateArea).GetField("m_allAreas", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly MethodInfo Enabled = typeof(PrivateArea).GetMethod("IsEnabled", Flags);
        private static readonly MethodInfo Inside = typeof(PrivateArea).GetMethod("IsInside", Flags);
        private static readonly MethodInfo Permitted = typeof(PrivateArea).GetMethod("IsPermitted", Flags);
        /// <summary>
        /// A position outside every enabled ward is allowed. Inside one or more, the actor must
        /// have created, or be permitted on, at least one covering ward. Example: inside two wards
        /// and permitted only on the second gives true.
        /// </summary>
        internal static bool Allowed(Vector3 position, long actor)
        {
            if (Areas == null || Enabled == null || Inside == null || Permitted == null) return false;
            bool covered = false;
            // Any reflection or cast failure is logged and counts as a refusal.
            try
            {
                foreach (PrivateArea area in (IEnumerable<PrivateArea>)Areas.GetValue(null))
                    if (area && (bool)Enabled.Invoke(area, null) && (bool)Inside.Invoke(area, new object[] { position, 0f }))
                    {
                        covered = true;
                        Piece piece = area.GetComponent<Piece>();
                        if ((piece && piece.GetCreator() == actor) || (bool)Permitted.Invoke(area, new object[] { actor })) return true;
                    }
                return !covered;
            }
            catch (Exception exception) { PowerElecPlugin.LogError("Ward access validation failed", exception); return false; }
        }
    }
}
