// Replacement for MonoMod's HookGen: the On.* and IL.* hook classes that the plugin names.
using System.Collections.Generic;
using GridEditor;
using MonoMod.Cil;

namespace On
{
    public static class EnemyDummy
    {
        public delegate EnemyAttackDecision orig_SetAttackDecision(global::EnemyDummy self);

        /// <summary>
        /// MonoMod's HookGen declares these as events with hook_ delegate types; here they are
        /// HookPoint fields, and += keeps only the latest hook for each method.
        /// </summary>
        public static HookPoint SetAttackDecision = new("EnemyDummy:SetAttackDecision");
    }

    public static class TownManager
    {
        public delegate void orig_CreateNewShopInventoryForPOI(global::TownManager self, MiniHexInfo _poi, List<FTK_itembase.ID> _baseItems, List<int> _shopQuantities, List<global::TownManager.ShopType> _shops, bool _townMarket, bool _nightMarket, bool _dungeonMerch, string _marketLookup);

        public delegate List<FTK_itembase> orig_GetFilteredMarketAllItems(global::TownManager self, int _level, bool _townMarket, bool _nightMarket, bool _dungeonMerch, bool _endDungeonFilter);

        public static HookPoint CreateNewShopInventoryForPOI = new("TownManager:CreateNewShopInventoryForPOI");

        public static HookPoint GetFilteredMarketAllItems = new("TownManager:GetFilteredMarketAllItems");
    }
}

namespace IL
{
    public static class CharacterSkills
    {
        public static HookPoint Entertain = new("CharacterSkills:Entertain");

        public static HookPoint Discipline = new("CharacterSkills:Discipline");
    }

    public static class CharacterDummy
    {
        public static HookPoint RespondToHit = new("CharacterDummy:RespondToHit");
    }
}
