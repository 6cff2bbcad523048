/*
 * Adds resin as an accepted fuel for fuel-burning Valheim smelters by installing Harmony patches
 * when the plugin wakes and removing them when it is destroyed. The patches find resin's shared
 * item name in ObjectDB and cache it. They read a smelter's current fuel from its ZDO through a
 * reflected network-view field. They hook the add-fuel action, hover text, the wood switch's item
 * list and the use check. When resin is used, one piece leaves the inventory, RPC_AddFuel is
 * invoked and the original method is skipped; every other case falls through to the game's own
 * code.
 */
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace ValheimResinFuel
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class ResinFuelPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "local.valheim.resinfuel";
        public const string PluginName = "ValheimResinFuel";
        public const string PluginVersion = "1.0.0";

        internal static BepInEx.Logging.ManualLogSource Log;
        private Harmony _harmony;

        private void Awake()
        {
            Log = Logger;
            _harmony = new Harmony(PluginGuid);
            // Only the patch methods declared in Patches are applied.
            _harmony.PatchAll(typeof(Patches));
            Log.LogInfo($"{PluginName} loaded (v{PluginVersion})");
        }

        private void OnDestroy()
        {
            // Removes only the patches registered under this plugin's Harmony id.
            _harmony?.UnpatchSelf();
        }
    }

    internal static class Patches
    {
        /// <summary>
        /// Looked up once and reused for every smelter instance.
        /// </summary>
        private static readonly FieldInfo NViewField =
            AccessTools.Field(typeof(Smelter), "m_nview");

        private static string _resinSharedName;

        internal static string ResinSharedName()
        {
            // The cache is filled only after ObjectDB yields the resin prefab, so earlier calls
            // retry the lookup on each call.
            if (_resinSharedName != null) return _resinSharedName;
            if (ObjectDB.instance != null)
            {
                GameObject resin = ObjectDB.instance.GetItemPrefab("Resin");
                ItemDrop drop = resin != null ? resin.GetComponent<ItemDrop>() : null;
                if (drop != null) { _resinSharedName = drop.m_itemData.m_shared.m_name; return _resinSharedName; }
            }
            // Fallback name returned while ObjectDB or the resin prefab is not yet available.
            return "$item_resin";
        }

        private static bool IsResin(ItemDrop.ItemData item)
        {
            if (item == null) return false;
            // A matching drop prefab name wins; otherwise the shared name decides.
            if (item.m_dropPrefab != null && item.m_dropPrefab.name == "Resin") return true;
            return item.m_shared.m_name == ResinSharedName();
        }

        private static ZNetView NView(Smelter s)
        {
            return (ZNetView)NViewField.GetValue(s);
        }

        private static float GetFuel(Smelter s)
        {
            ZNetView nv = NView(s);
            // Without a valid network view the smelter reads as empty.
            if (nv == null || !nv.IsValid()) return 0f;
            return nv.GetZDO().GetFloat(ZDOVars.s_fuel, 0f);
        }

        // ---- AddFuel override: burn resin as fuel --------------------------
        // Returns false when resin is handled so the original OnAddFuel does
        // NOT also run / double-consume fuel.
        [HarmonyPatch(typeof(Smelter), "OnAddFuel")]
        [HarmonyPrefix]
        [HarmonyPriority(Priority.Low)]
        private static bool OnAddFuelPrefix(Smelter __instance, Humanoid user,
                                            ItemDrop.ItemData item, ref bool __result)
        {
            // A null m_fuelItem means the smelter burns no fuel, so the original runs untouched.
            if (__instance.m_fuelItem == null) return true; // vanilla (charcoal kilns)
            bool isResin = IsResin(item);
            // A null item is the generic use action, which may still pick resin from the
            // inventory.
            if (item != null && !isResin) return true; // wood / fuel -> native

            // Full when less than one unit of room remains, e.g. with m_maxFuel 10, fuel 9.5
            // counts as full but 9 does not.
            if (GetFuel(__instance) > __instance.m_maxFuel - 1f)
            {
                user.Message(MessageHud.MessageType.Center, "$msg_itsfull");
                __result = false;
                return false; // skip native
            }
            Inventory inventory = user.GetInventory();
            if (inventory == null) return true;
            string name = ResinSharedName();
            bool have = inventory.HaveItem(name);

            // Without a specific item, resin from the inventory is used when present.
            if ((item == null && have) || isResin)
            {
                // When the passed resin cannot be found by shared name in the inventory, the
                // original method handles it.
                if (!inventory.HaveItem(name)) return true; // let original show "no fuel"
                inventory.RemoveItem(name, 1);
                // Fuel is raised through the smelter's RPC rather than written to the ZDO here.
                NView(__instance)?.InvokeRPC("RPC_AddFuel");
                user.Message(MessageHud.MessageType.Center, "$msg_added " + name);
                __result = true;
                return false;
            }
            return true; // no resin -> vanilla handles it
        }

        // ---- hover tip: show resin as a usable fuel ------------------------
        [HarmonyPatch(typeof(Smelter), "OnHoverAddFuel")]
        [HarmonyPostfix]
        private static void OnHoverAddFuelPostfix(Smelter __instance, ref string __result)
        {
            if (__instance.m_fuelItem == null) return; // kilns
            // Appends a second prompt line so resin is offered alongside the normal fuel.
            __result += "\n[<color=yellow><b>$KEY_Use</b></color>] "
                      + Localization.instance.Localize("$piece_smelter_add " + ResinSharedName());
        }

        // ---- allow resin as a fuel ITEM on the SMELTER (GetItems path) -----
        [HarmonyPatch(typeof(Smelter), "TryGetItems")]
        [HarmonyPostfix]
        private static void TryGetItemsPostfix(Smelter __instance, Switch switchRef,
                                               bool __result, System.Collections.Generic.List<string> items)
        {
            // Resin joins the item list only when the original succeeded for the wood switch.
            if (__result && switchRef == __instance.m_addWoodSwitch && items != null)
                items.Add(ResinSharedName());
        }

        // ---- lets the Use action proceed when player holds resin -----------
        [HarmonyPatch(typeof(Smelter), "CanUseItems")]
        [HarmonyPrefix]
        private static bool CanUseItemsPrefix(Smelter __instance, Player player,
                                              Switch switchRef, ref bool __result)
        {
            if (switchRef != __instance.m_addWoodSwitch || __instance.m_fuelItem == null) return true;
            // A full smelter is left to the original check.
            if (GetFuel(__instance) > __instance.m_maxFuel - 1f) return true;

            // Holding resin is enough to allow the action even without the regular fuel item.
            if (player != null && player.GetInventory().HaveItem(ResinSharedName()))
            {
                __result = true;
                return false; // bypass original wood-only check
            }
            return true;
        }
    }
}
