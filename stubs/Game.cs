// Plain stand-in for the game's classes that the plugin names, with the state its hooks change; Entertain,
// Discipline and RespondToHit keep the IL layout that its IL hooks look for.
using System.Collections.Generic;
using GridEditor;
using UnityEngine;

namespace GridEditor
{
    public class FTK_itembase
    {
        public enum ID
        {
            None
        }

        public List<FTK_proficiencyTable.ID> m_ProficiencyIDs = new();

        public List<FTK_proficiencyTable.ID> GetProficiencyIDs() => m_ProficiencyIDs;
    }

    public class FTK_proficiencyTable
    {
        public enum ID
        {
            None,
            Strike,
            Sweep
        }

        public CharacterDummy.TargetType m_Target;
    }

    public class FTK_proficiencyTableDB
    {
        public static FTK_proficiencyTableDB GetDB() => new();

        // Sweep is the one attack aimed at the whole party.
        public FTK_proficiencyTable GetEntry(FTK_proficiencyTable.ID _id)
        {
            return new FTK_proficiencyTable { m_Target = _id == FTK_proficiencyTable.ID.Sweep ? CharacterDummy.TargetType.All : CharacterDummy.TargetType.Single };
        }
    }
}

public class CharacterStats
{
    public int m_PlayerLevel;
    public int m_Gold;
    public int m_FocusPoints;

    public int MaxFocus { get; set; }
}

public class CharacterOverworld
{
    public CharacterStats m_CharacterStats = new();
}

public class CharacterDummy
{
    public enum TargetType
    {
        Single,
        All
    }

    public CharacterOverworld m_CharacterOverworld = new();

    public void RespondToHit(int _damage)
    {
        int hit0, hit1, hit2, focus, hit4, hit5, hit6, hit7, hit8, hit9, hit10, hit11, hit12, hit13, hit14, hit15, hit16, hit17, hit18, hit19, hit20, hit21, hit22, hit23;
        CharacterDummy dummy = this;
        focus = dummy.m_CharacterOverworld.m_CharacterStats.m_FocusPoints;
        if (_damage > 0)
        {
            dummy.m_CharacterOverworld.m_CharacterStats.m_FocusPoints = focus + 1;
        }
    }
}

public class CharacterSkills
{
    public static void Entertain(CharacterOverworld _cow)
    {
        _cow.m_CharacterStats.m_Gold += Random.Range(2, 5) * (_cow.m_CharacterStats.m_PlayerLevel + 1);
    }

    public static void Discipline(List<CharacterDummy> _party)
    {
        for (int i = 0; i < _party.Count; i++)
        {
            CharacterDummy dummy = _party[i];
            int gain = 1;
            int focus = dummy.m_CharacterOverworld.m_CharacterStats.m_FocusPoints;
            dummy.m_CharacterOverworld.m_CharacterStats.m_FocusPoints = focus + gain;
        }
    }
}

public class CharacterEventListener
{
    public FTK_itembase m_Weapon = new();
}

public class EnemyAttackDecision(FTK_proficiencyTable.ID _id)
{
    public FTK_proficiencyTable.ID m_ProficiencyID = _id;
}

public class EnemyDummy
{
    public CharacterEventListener m_EventListener = new();

    public EnemyAttackDecision SetAttackDecision() => new EnemyAttackDecision(m_EventListener.m_Weapon.GetProficiencyIDs()[0]);
}

public class EncounterSession
{
    public static EncounterSession Instance = new();

    public bool m_PlayersTaunting;

    public bool AnyPlayersTaunting() => m_PlayersTaunting;
}

public class MiniHexInfo
{
    public List<int> m_ShopQuantities;
}

public class FTKRandom
{
    public void ShuffleList<T>(List<T> _list)
    {
        for (int i = _list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            (_list[i], _list[j]) = (_list[j], _list[i]);
        }
    }
}

public class TownManager
{
    public enum ShopType
    {
        Market
    }

    public List<FTK_itembase> m_TownMarketItems = new();
    public List<FTK_itembase> m_NightMarketItems = new();
    public List<FTK_itembase> m_DungeonMerchItems = new();

    public void CreateNewShopInventoryForPOI(MiniHexInfo _poi, List<FTK_itembase.ID> _baseItems, List<int> _shopQuantities, List<ShopType> _shops, bool _townMarket, bool _nightMarket, bool _dungeonMerch, string _marketLookup = "")
    {
        _poi.m_ShopQuantities = _shopQuantities;
    }

    public List<FTK_itembase> GetFilteredMarketAllItems(int _level, bool _townMarket, bool _nightMarket, bool _dungeonMerch, bool _endDungeonFilter)
    {
        var items = new List<FTK_itembase>();
        if (_townMarket)
            items.AddRange(m_TownMarketItems);
        if (_nightMarket)
            items.AddRange(m_NightMarketItems);
        if (_dungeonMerch)
            items.AddRange(m_DungeonMerchItems);
        return items;
    }
}
