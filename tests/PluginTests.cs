/*
 * Loads the plugin's hooks once in the static constructor, before any test runs, and then calls
 * the game's methods directly, so every assertion sees hooked behaviour. Each expected value
 * differs from what the unhooked methods give. The taunt test changes the shared
 * EncounterSession.Instance flag and sets it back to false at its end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GridEditor;
using Xunit;
using static GridEditor.FTK_proficiencyTable;

public class PluginTests
{
    // The host loads the plugin once; hooks would stack if Awake ran twice.
    static PluginTests() => typeof(FTKtest.Plugin).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new FTKtest.Plugin(), null);

    // Focus after a gain, of a party member below its maximum of 3 and of one at it.
    private static int[] FocusAfter(Action<List<CharacterDummy>> gain)
    {
        // Unhooked, Discipline and RespondToHit each add 1 to both members, giving {2, 4}; the
        // tests expect {2, 3}, so the second member's gain must stop at MaxFocus.
        var party = new[] { 1, 3 }.Select(focus => new CharacterDummy { m_CharacterOverworld = { m_CharacterStats = { m_FocusPoints = focus, MaxFocus = 3 } } }).ToList();
        gain(party);
        return party.Select(dummy => dummy.m_CharacterOverworld.m_CharacterStats.m_FocusPoints).ToArray();
    }

    [Fact]
    public void EntertainPaysSixToEightTimesLevelPlusOne()
    {
        // Unhooked, Random.Range(2, 5) gives 2 to 4 (the upper bound is exclusive), times level 2
        // + 1 = 3, so 6, 9 or 12; the expected 18, 21 and 24 are 3 × {6, 7, 8}.
        var cow = new CharacterOverworld { m_CharacterStats = { m_PlayerLevel = 2 } };
        CharacterSkills.Entertain(cow);
        Assert.Contains(cow.m_CharacterStats.m_Gold, new[] { 18, 21, 24 });
    }

    [Fact]
    public void DisciplineAddsNoFocusAtTheMaximum() => Assert.Equal(new[] { 2, 3 }, FocusAfter(CharacterSkills.Discipline));

    [Fact]
    public void BeingHitAddsNoFocusAtTheMaximum() => Assert.Equal(new[] { 2, 3 }, FocusAfter(party => party.ForEach(dummy => dummy.RespondToHit(5))));

    [Fact]
    public void TauntedEnemyPicksNoAttackAimedAtAll()
    {
        // Unhooked, the first proficiency is taken, which is Sweep, and Sweep is the entry that
        // targets All.
        var enemy = new EnemyDummy { m_EventListener = { m_Weapon = { m_ProficiencyIDs = { ID.Sweep, ID.Strike } } } };
        EncounterSession.Instance.m_PlayersTaunting = true;
        Assert.Equal(ID.Strike, enemy.SetAttackDecision().m_ProficiencyID);
        enemy.m_EventListener.m_Weapon.m_ProficiencyIDs.Remove(ID.Strike);
        // With only Sweep left, a taunted enemy is expected to choose None rather than an attack
        // aimed at all.
        Assert.Equal(ID.None, enemy.SetAttackDecision().m_ProficiencyID);
        EncounterSession.Instance.m_PlayersTaunting = false;
        Assert.Equal(ID.Sweep, enemy.SetAttackDecision().m_ProficiencyID);
    }

    [Fact]
    public void OnlyDungeonMerchantsStockMore()
    {
        MiniHexInfo dungeon = new(), town = new();
        // Unhooked, the quantities are stored as given; only the dungeon merchant (the last flag)
        // is expected to come back changed.
        new TownManager().CreateNewShopInventoryForPOI(dungeon, null, new List<int> { 1, 2, 3 }, null, false, false, true);
        new TownManager().CreateNewShopInventoryForPOI(town, null, new List<int> { 1, 2, 3 }, null, true, false, false);
        Assert.Equal(new[] { 15, 10, 15 }, dungeon.m_ShopQuantities);
        Assert.Equal(new[] { 1, 2, 3 }, town.m_ShopQuantities);
    }

    [Fact]
    public void DungeonMerchantsDrawEachItemOfEveryMarketOnce()
    {
        FTK_itembase sword = new(), shield = new(), potion = new();
        var manager = new TownManager { m_TownMarketItems = { sword, shield }, m_NightMarketItems = { shield, potion }, m_DungeonMerchItems = { potion } };
        // Unhooked, only the dungeon list, [potion], is returned. The expected three items with a
        // count of 3 means that shield and potion, which each appear in two lists, are drawn once.
        var items = manager.GetFilteredMarketAllItems(1, false, false, true, false);
        Assert.True(items.Count == 3 && items.ToHashSet().SetEquals(new[] { sword, shield, potion }));
        // The town market alone is expected unchanged, in list order.
        Assert.Equal(new[] { sword, shield }, manager.GetFilteredMarketAllItems(1, true, false, false, false));
    }
}
