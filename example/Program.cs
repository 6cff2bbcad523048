// The start: does the host's part, loads the plug-in and lets a player use a smelter.
using System;
using System.Linq;
using UnityEngine;
using ValheimResinFuel;

public static class Program
{
    /// <summary>
    /// Must run before NewSmelter or Carrying, because both look up prefabs in ObjectDB.instance,
    /// which is null until this runs. Each item name is "$item_" plus the lowercased name, so
    /// "Resin" becomes "$item_resin", a key that Localization translates.
    /// </summary>
    public static ResinFuelPlugin Load()
    {
        ObjectDB.instance = new ObjectDB();
        foreach (string name in new[] { "Resin", "Wood" })
        {
            GameObject prefab = new GameObject { name = name };
            prefab.AddComponent<ItemDrop>().m_itemData.m_shared.m_name = "$item_" + name.ToLower();
            ObjectDB.instance.Add(prefab);
        }
        return new GameObject().AddComponent<ResinFuelPlugin>();
    }

    public static Smelter NewSmelter() => new Smelter { m_fuelItem = ObjectDB.instance.GetItemPrefab("Wood").GetComponent<ItemDrop>(), m_maxFuel = 3 };

    public static Player Carrying(params string[] names)
    {
        Player player = new Player();
        // If a name has no registered prefab, GetItemPrefab returns null and the GetComponent call
        // throws.
        player.GetInventory().AddRange(names.Select(name => ObjectDB.instance.GetItemPrefab(name).GetComponent<ItemDrop>().m_itemData));
        return player;
    }

    public static void Main(string[] args)
    {
        ResinFuelPlugin plugin = Load();
        Smelter smelter = NewSmelter();
        Player player = Carrying(args.Length > 0 ? args : new[] { "Resin", "Wood", "Resin" });
        smelter.TryGetItems(player, smelter.m_addWoodSwitch, out var items);
        Console.WriteLine($"{smelter.OnHoverAddFuel()}\nItems: {string.Join(" ", items)}\nCan use: {smelter.CanUseItems(player, smelter.m_addWoodSwitch)}");
        // Makes one more attempt than the number of items carried, so the default three items give
        // four attempts and the run always goes one use past them.
        for (int uses = player.GetInventory().Count; uses >= 0; uses--)
        {
            smelter.OnAddFuel(smelter.m_addWoodSwitch, player, null);
        }
        Console.WriteLine($"{smelter.OnHoverAddFuel()}\nCarries: {string.Join(" ", player.GetInventory().Select(item => item.m_shared.m_name))}");
        // Destroy runs the plug-in's OnDestroy. LoadAndUnload checks that no patches remain after
        // this call.
        UnityEngine.Object.Destroy(plugin);
    }
}
