// Stand-ins for the hosts, which cannot run here: Unity, BepInEx, HarmonyX's two calls (on Lib.Harmony) and Valheim.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using HarmonyLib;
using UnityEngine;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        internal void Send(string message) => GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(this, null);

        /// <summary>
        /// Calls OnDestroy at once and leaves the object usable. Unity instead delays destruction
        /// until after the current frame's Update loop.
        /// </summary>
        public static void Destroy(Object obj) => obj.Send("OnDestroy");
    }

    public class MonoBehaviour : Object;

    public class GameObject : Object
    {
        private readonly List<MonoBehaviour> m_components = new();

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T();
            m_components.Add(component);
            component.Send("Awake");
            return component;
        }

        public T GetComponent<T>() where T : class => m_components.Find(component => component is T) as T;
    }
}

namespace BepInEx
{
    /// <summary>
    /// Discards its three arguments, whereas BepInEx's attribute keeps them as GUID, Name and
    /// Version.
    /// </summary>
    public class BepInPlugin : Attribute { public BepInPlugin(string GUID, string Name, string Version) { } }

    public class BaseUnityPlugin : MonoBehaviour { protected Logging.ManualLogSource Logger { get; } = new(); }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// Prints only the message, whereas BepInEx passes it to its log listeners, and its console
    /// output adds the log level and source name.
    /// </summary>
    public class ManualLogSource { public void LogInfo(object data) => Console.WriteLine(data); }
}

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();

        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}

public class Smelter : MonoBehaviour
{
    public ItemDrop m_fuelItem;
    public int m_maxFuel;
    public Switch m_addWoodSwitch = new();
    private ZNetView m_nview = new();

    public Smelter() => m_nview.m_functions["RPC_AddFuel"] = () => m_nview.GetZDO()[ZDOVars.s_fuel] = GetFuel() + 1f;

    private string Fuel => m_fuelItem?.m_itemData.m_shared.m_name;

    private float GetFuel() => m_nview.GetZDO().GetFloat(ZDOVars.s_fuel, 0f);

    public bool OnAddFuel(Switch sw, Humanoid user, ItemDrop.ItemData item)
    {
        string why = Fuel == null || (item != null && item.m_shared.m_name != Fuel) ? "$msg_wrongitem"
            : GetFuel() > m_maxFuel - 1 ? "$msg_itsfull" : user.GetInventory().HaveItem(Fuel) ? null : "$msg_donthaveany " + Fuel;
        if (why == null)
        {
            user.GetInventory().RemoveItem(Fuel, 1);
            m_nview.InvokeRPC("RPC_AddFuel");
        }
        user.Message(MessageHud.MessageType.Center, why ?? "$msg_added " + Fuel);
        return why == null;
    }

    public string OnHoverAddFuel() => Localization.instance.Localize($"Fuel {GetFuel()}/{m_maxFuel}\n[$KEY_Use] $piece_smelter_add {Fuel}");

    public bool TryGetItems(Player player, Switch switchRef, out List<string> items)
    {
        items = new() { Fuel };
        return switchRef == m_addWoodSwitch && Fuel != null;
    }

    public bool CanUseItems(Player player, Switch switchRef) => switchRef == m_addWoodSwitch && GetFuel() <= m_maxFuel - 1 && player.GetInventory().HaveItem(Fuel);
}

public class Switch : MonoBehaviour;

public class ZNetView : MonoBehaviour
{
    public Dictionary<string, Action> m_functions = new();
    private readonly ZDO m_zdo = new();

    public bool IsValid() => m_zdo != null;

    public ZDO GetZDO() => m_zdo;

    public void InvokeRPC(string method, params object[] parameters) => m_functions[method]();
}

public class ZDO : Dictionary<int, float>
{
    public float GetFloat(int hash, float defaultValue) => TryGetValue(hash, out float value) ? value : defaultValue;
}

public static class ZDOVars { public static readonly int s_fuel = "fuel".GetHashCode(); }

public class ObjectDB : List<GameObject>
{
    public static ObjectDB instance;

    public GameObject GetItemPrefab(string name) => Find(item => item.name == name);
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        public GameObject m_dropPrefab;
        public SharedData m_shared = new();

        public class SharedData { public string m_name; }
    }
}

public class Inventory : List<ItemDrop.ItemData>
{
    public bool HaveItem(string name) => Exists(item => item.m_shared.m_name == name);

    public void RemoveItem(string name, int amount) => RemoveAll(item => item.m_shared.m_name == name && amount-- > 0);
}

public class Humanoid : MonoBehaviour
{
    private readonly Inventory m_inventory = new();

    public Inventory GetInventory() => m_inventory;

    public void Message(MessageHud.MessageType type, string msg) => Console.WriteLine(Localization.instance.Localize(msg));
}

public class Player : Humanoid;

public class MessageHud { public enum MessageType { Center } }

public class Localization : Dictionary<string, string>
{
    public static Localization instance = new()
    {
        ["piece_smelter_add"] = "Add", ["item_resin"] = "Resin", ["item_wood"] = "Wood", ["msg_added"] = "Added",
        ["msg_itsfull"] = "It's full"
    };

    public string Localize(string text) => Regex.Replace(text, @"\$(\w+)", m => TryGetValue(m.Groups[1].Value, out string word) ? word : m.Value);
}
