using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GridEditor;
using Xunit;
using static GridEditor.FTK_proficiencyTable;

public class PluginTests
{
    // The host loads the plugin once; hooks would stack if Awake ran twice.
    static PluginTests()
    {
        typeof(FTKtest.Plugin).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new FTKtest.Plugin(), null);
    }

    private static CharacterDummy Dummy(int focus, out CharacterStats stats)
    {
        var dummy = new CharacterDummy();
        stats = dummy.m_CharacterOverworld.m_CharacterStats;
        stats.m_FocusPoints = focus;
        stats.MaxFocus = 3;
        return dummy;
    }

    [Fact]
    public void EntertainPaysSixToEightTimesLevelPlusOne()
    {
        var cow = new CharacterOverworld { m_CharacterStats = { m_PlayerLevel = 2 } };
        CharacterSkills.Entertain(cow);
        Assert.Contains(cow.m_CharacterStats.m_Gold, new[] { 18, 21, 24 });
    }

    [Fact]
    public void DisciplineAddsNoFocusAtTheMaximum()
    {
        CharacterSkills.Discipline(new List<CharacterDummy> { Dummy(1, out var below), Dummy(3, out var full) });
        Assert.Equal(new[] { 2, 3 }, new[] { below.m_FocusPoints, full.m_FocusPoints });
    }

    [Fact]
    public void BeingHitAddsNoFocusAtTheMaximum()
    {
        Dummy(1, out var below).RespondToHit(5);
        Dummy(3, out var full).RespondToHit(5);
        Assert.Equal(new[] { 2, 3 }, new[] { below.m_FocusPoints, full.m_FocusPoints });
    }

    [Fact]
    public void TauntedEnemyPicksNoAttackAimedAtAll()
    {
        var enemy = new EnemyDummy();
        var attacks = enemy.m_EventListener.m_Weapon.m_ProficiencyIDs;
        attacks.AddRange(new[] { ID.Sweep, ID.Strike });
        EncounterSession.Instance.m_PlayersTaunting = true;
        Assert.Equal(ID.Strike, enemy.SetAttackDecision().m_ProficiencyID);
        attacks.Remove(ID.Strike);
        Assert.Equal(ID.None, enemy.SetAttackDecision().m_ProficiencyID);
        EncounterSession.Instance.m_PlayersTaunting = false;
        Assert.Equal(ID.Sweep, enemy.SetAttackDecision().m_ProficiencyID);
    }

    [Fact]
    public void OnlyDungeonMerchantsStockMore()
    {
        MiniHexInfo dungeon = new MiniHexInfo(), town = new MiniHexInfo();
        new TownManager().CreateNewShopInventoryForPOI(dungeon, null, new List<int> { 1, 2, 3 }, null, false, false, true);
        new TownManager().CreateNewShopInventoryForPOI(town, null, new List<int> { 1, 2, 3 }, null, true, false, false);
        Assert.Equal(new[] { 15, 10, 15 }, dungeon.m_ShopQuantities);
        Assert.Equal(new[] { 1, 2, 3 }, town.m_ShopQuantities);
    }

    [Fact]
    public void DungeonMerchantsDrawEachItemOfEveryMarketOnce()
    {
        FTK_itembase sword = new FTK_itembase(), shield = new FTK_itembase(), potion = new FTK_itembase();
        var manager = new TownManager { m_TownMarketItems = { sword, shield }, m_NightMarketItems = { shield, potion }, m_DungeonMerchItems = { potion } };
        var items = manager.GetFilteredMarketAllItems(1, false, false, true, false);
        Assert.True(items.Count == 3 && items.ToHashSet().SetEquals(new[] { sword, shield, potion }));
        Assert.Equal(new[] { sword, shield }, manager.GetFilteredMarketAllItems(1, true, false, false, false));
    }
}
