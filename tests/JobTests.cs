/*
 * Checks how the loaded plug-in changes the smelter's fuel handling, using only the smelter's
 * public calls and the captured Console text. xUnit builds a new instance for each test, so each
 * test gets its own smelter (Wood fuel, room for 3) and a player carrying Resin, Resin, Wood in
 * that order, while the static constructor loads the plug-in once for the class. Use clears the
 * captured text, makes one add-fuel attempt with an optional held item, and returns the message
 * that attempt printed, trimmed.
 */
using System;
using System.IO;
using HarmonyLib;
using ValheimResinFuel;
using Xunit;
using static Xunit.Assert;

// Harmony's patches are global: the plug-in is loaded once.
public class JobTests
{
    private readonly StringWriter m_out = new();
    private readonly Smelter m_smelter = Program.NewSmelter();
    private readonly Player m_player = Program.Carrying("Resin", "Resin", "Wood");

    static JobTests() => Program.Load();

    public JobTests() => Console.SetOut(m_out);

    private string Use(ItemDrop.ItemData item = null)
    {
        m_out.GetStringBuilder().Clear();
        m_smelter.OnAddFuel(m_smelter.m_addWoodSwitch, m_player, item);
        return m_out.ToString().Trim();
    }

    [Fact]
    public void LoadAndUnload()
    {
        Program.Main(new[] { "Wood" });
        bool patched = Harmony.HasAnyPatches(ResinFuelPlugin.PluginGuid);
        // Loads again to restore the patches that Main's Destroy removed, because later tests in
        // the same process depend on them.
        Program.Load();
        StartsWith("ValheimResinFuel loaded (v1.0.0)", m_out.ToString());
        False(patched);
    }

    [Fact]
    public void HeldResinByNameOrDropPrefabBurnsUnlessFull()
    {
        m_smelter.m_maxFuel = 0;
        // With room 0, the full check 0 > 0 - 1 already holds at zero fuel, so even the held Resin
        // is refused.
        Equal("It's full", Use(m_player.GetInventory()[0]));
        m_smelter.m_maxFuel = 1;
        // The held item has only a drop prefab and no name. One Resin leaves the inventory, so
        // three items become two.
        Equal("Added Resin", Use(new ItemDrop.ItemData { m_dropPrefab = ObjectDB.instance.GetItemPrefab("Resin") }));
        Equal(2, m_player.GetInventory().Count);
        StartsWith("Fuel 1/1", m_smelter.OnHoverAddFuel());
    }

    [Fact]
    public void HeldWoodAndKilnsGoTheGamesWay()
    {
        Equal("Added Wood", Use(m_player.GetInventory()[2]));
        m_smelter.m_fuelItem = null;
        Equal("$msg_wrongitem", Use());
        DoesNotContain("Resin", m_smelter.OnHoverAddFuel());
        False(m_smelter.CanUseItems(m_player, m_smelter.m_addWoodSwitch));
    }

    [Fact]
    public void PlainUseTakesResinFirst()
    {
        m_smelter.m_maxFuel = 4;
        // With room 4 the smelter never fills after three adds, so the fourth refusal comes from
        // running out of items.
        Equal(new[] { "Added Resin", "Added Resin", "Added Wood", "$msg_donthaveany Wood" }, new[] { Use(), Use(), Use(), Use() });
    }

    [Fact]
    public void HoverTipOffersResin() => EndsWith("\n[<color=yellow><b>$KEY_Use</b></color>] Add Resin", m_smelter.OnHoverAddFuel());

    [Fact]
    public void ItemListOffersResin()
    {
        m_smelter.TryGetItems(null, m_smelter.m_addWoodSwitch, out var items);
        Equal(new[] { "$item_wood", "$item_resin" }, items);
    }

    [Fact]
    public void UseCheckLetsResinThroughOnTheFuelSwitchWhenNotFull()
    {
        Player player = Program.Carrying("Resin");
        True(m_smelter.CanUseItems(player, m_smelter.m_addWoodSwitch));
        // Switches are compared by reference, so a newly made Switch never counts as the fuel
        // switch.
        False(m_smelter.CanUseItems(player, new Switch()));
        m_smelter.m_maxFuel = 0;
        False(m_smelter.CanUseItems(player, m_smelter.m_addWoodSwitch));
    }
}
