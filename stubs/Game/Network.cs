// Stand-in for the game's network, player, ward and text classes (not the game itself): this peer
// with network time from the frame clock, per-object data with an owner, RPCs delivered when the
// target is this peer and lost otherwise, the local player, wards and the localization.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public interface Hoverable { string GetHoverText(); string GetHoverName(); }
public interface Interactable { bool Interact(Humanoid user, bool hold, bool alt); bool UseItem(Humanoid user, ItemDrop.ItemData item); }

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    private static readonly DateTime Start = new DateTime(2026, 1, 1);
    private readonly long uid = new System.Random().NextInt64(1, long.MaxValue);
    private void Awake() { instance = this; }
    public long GetUID() { return uid; }
    public DateTime GetTime() { return Start.AddSeconds(Time.time); }
}

public class ZDO
{
    private readonly Dictionary<string, object> data = new Dictionary<string, object>();
    private long owner;
    public long GetOwner() { return owner; }
    public void SetOwner(long uid) { owner = uid; }
    public bool IsOwner() { return ZNet.instance && owner == ZNet.instance.GetUID(); }
    public void Set(string name, float value) { data[name] = value; }
    public void Set(string name, int value) { data[name] = value; }
    public void Set(string name, long value) { data[name] = value; }
    public void Set(string name, bool value) { data[name] = value; }
    private T Get<T>(string name, T fallback) { return data.TryGetValue(name, out object v) && v is T t ? t : fallback; }
    public float GetFloat(string name, float defaultValue = 0f) { return Get(name, defaultValue); }
    public int GetInt(string name, int defaultValue = 0) { return Get(name, defaultValue); }
    public long GetLong(string name, long defaultValue = 0L) { return Get(name, defaultValue); }
    public bool GetBool(string name, bool defaultValue = false) { return Get(name, defaultValue); }
}

public class ZNetView : MonoBehaviour
{
    public bool m_persistent;
    private ZDO m_zdo;
    private readonly Dictionary<string, Delegate> m_functions = new Dictionary<string, Delegate>();

    /// <summary>A placed object gets its data, owned by this peer.</summary>
    private void Awake()
    {
        if (!ZNet.instance) return;
        m_zdo = new ZDO();
        m_zdo.SetOwner(ZNet.instance.GetUID());
    }
    private void OnDestroy() { m_zdo = null; }
    public bool IsValid() { return m_zdo != null; }
    public bool IsOwner() { return IsValid() && m_zdo.IsOwner(); }
    public ZDO GetZDO() { return m_zdo; }
    public void Register<T1, T2>(string name, Action<long, T1, T2> f) { m_functions[name] = f; }
    public void Register<T1, T2, T3>(string name, Action<long, T1, T2, T3> f) { m_functions[name] = f; }
    public void InvokeRPC(string method, params object[] parameters) { InvokeRPC(m_zdo.GetOwner(), method, parameters); }
    /// <summary>
    /// A call aimed at any other peer, or at a method that is not registered, is dropped here. In
    /// the game, the routed RPC is sent over the network to that peer.
    /// </summary>
    public void InvokeRPC(long targetPeerID, string method, params object[] parameters)
    {
        long self = ZNet.instance.GetUID();
        if (IsValid() && targetPeerID == self && m_functions.TryGetValue(method, out Delegate f))
            f.DynamicInvoke(new object[] { self }.Concat(parameters).ToArray());
    }
}

public class Character : MonoBehaviour
{
    protected ZNetView m_nview;
    public bool m_dead;
    protected virtual void Awake() { m_nview = GetComponent<ZNetView>(); }
    public long GetOwner() { return m_nview.GetZDO().GetOwner(); }
    public bool IsDead() { return m_dead; }
}

public class Humanoid : Character { }

public class Player : Humanoid
{
    public static Player m_localPlayer;
    private static readonly List<Player> s_players = new List<Player>();
    private long m_playerID;
    public bool m_teleporting, m_attached;
    protected override void Awake() { base.Awake(); m_playerID = new System.Random().NextInt64(1, long.MaxValue); s_players.Add(this); }
    private void OnDestroy() { s_players.Remove(this); if (m_localPlayer == this) m_localPlayer = null; }
    public long GetPlayerID() { return m_playerID; }
    public static Player GetPlayer(long playerID) { return s_players.Find(p => p && p.m_playerID == playerID); }
    public bool IsTeleporting() { return m_teleporting; }
    public bool IsAttached() { return m_attached; }
}

public class PrivateArea : MonoBehaviour
{
    private static readonly List<PrivateArea> m_allAreas = new List<PrivateArea>();
    public float m_radius = 32f;
    private bool m_enabled = true;
    private readonly List<long> m_permitted = new List<long>();
    private void Awake() { m_allAreas.Add(this); }
    private void OnDestroy() { m_allAreas.Remove(this); }
    public void SetEnabled(bool enabled) { m_enabled = enabled; }
    public void AddPermitted(long playerID) { m_permitted.Add(playerID); }
    private bool IsEnabled() { return m_enabled; }
    private bool IsInside(Vector3 point, float radius) { return Vector3.Distance(transform.position, point) < m_radius + radius; }
    private bool IsPermitted(long playerID) { return m_permitted.Contains(playerID); }
    private bool HasAccess(long playerID) { Piece piece = GetComponent<Piece>(); return (piece && piece.GetCreator() == playerID) || IsPermitted(playerID); }

    /// <summary>The local player may act at a point that no enabled ward covers, or that a covering
    /// ward lets them act in.</summary>
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        long player = Player.m_localPlayer ? Player.m_localPlayer.GetPlayerID() : 0L;
        var covering = m_allAreas.Where(a => a && a.IsEnabled() && a.IsInside(point, radius)).ToList();
        return covering.Count == 0 || covering.Any(a => a.HasAccess(player));
    }
}

public class Localization
{
    public static Localization instance { get; private set; } = new Localization();
    private readonly Dictionary<string, string> words = new Dictionary<string, string>();
    /// <summary>Starts afresh with the host's new world.</summary>
    public static void Reset() { instance = new Localization(); }
    public void AddWord(string key, string value) { words[key] = value; }
    /// <summary>Replaces each known $token, and $KEY_Use with the use key.</summary>
    public string Localize(string text)
    {
        // $KEY_Use always becomes E here, whereas the game puts in the key currently bound to use.
        return Regex.Replace(text, @"\$(\w+)", m => m.Groups[1].Value == "KEY_Use" ? "E" : words.TryGetValue(m.Groups[1].Value, out string w) ? w : m.Value);
    }
}
