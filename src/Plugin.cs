/*
 * Rewrites and wraps game methods when the plugin loads, changing combat and shop behaviour. Awake
 * registers three IL manipulators that edit instruction sequences inside
 * CharacterSkills.Entertain, CharacterSkills.Discipline and CharacterDummy.RespondToHit. It also
 * registers three On hooks, which receive the original method as a delegate. The IL patches rely
 * on exact opcode patterns, and GotoNext throws if a pattern is absent. The On hooks adjust
 * arguments before calling orig, post-process its result, or skip it entirely, as the taunt path
 * of SetAttackDecisionModified does by using NoAOEAttack.
 */
using BepInEx;
using GridEditor;
using MonoMod.Cil;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static GridEditor.FTK_itembase;
using static GridEditor.FTK_proficiencyTable;
using static TownManager;

namespace FTKtest
{


    [BepInPlugin(PluginInfo.PLUGIN_GUID, PluginInfo.PLUGIN_NAME, PluginInfo.PLUGIN_VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        private void Awake()
        {
            // Plugin startup logic
            Logger.LogInfo($"Plugin {PluginInfo.PLUGIN_GUID} is loaded!");

            // Targets the expression Random.Range(2, 5) * (m_PlayerLevel + 1). GotoNext leaves the
            // cursor on the ldc.i4 2, so the first edit rewrites the lower bound. The cursor then
            // steps to the upper bound. Unity's integer Range excludes its maximum, so the roll
            // changes from 2–4 to 6–8; at level 2 the result moves from 6–12 to 18–24.
            IL.CharacterSkills.Entertain += (il) => {
                var cursor = new MonoMod.Cil.ILCursor(il);
                cursor.GotoNext(
                x => x.MatchLdcI4(2),
                x => x.MatchLdcI4(5),
                x => x.MatchCall<Random>("Range"),
                x => x.MatchLdarg(0),
                x => x.MatchLdfld<CharacterOverworld>("m_CharacterStats"),
                x => x.MatchLdfld<CharacterStats>("m_PlayerLevel"),
                x => x.MatchLdcI4(1),
                x => x.MatchAdd(),
                x => x.MatchMul()
                );
                cursor.Next.OpCode = Mono.Cecil.Cil.OpCodes.Ldc_I4_6;
                cursor.Index += 1;
                cursor.Next.OpCode = Mono.Cecil.Cil.OpCodes.Ldc_I4_S;
                cursor.Next.Operand = (sbyte)9;
            };

            IL.CharacterSkills.Discipline += (il) => {
                var cursor = new MonoMod.Cil.ILCursor(il);
                cursor.GotoNext(
                    x => x.MatchLdloc(1),
                    x => x.MatchLdfld<CharacterDummy>("m_CharacterOverworld"),
                    x => x.MatchLdfld<CharacterOverworld>("m_CharacterStats"),
                    x => x.MatchLdfld<CharacterStats>("m_FocusPoints")
                );
                // Steps past the four matched loads, so the cursor sits right after m_FocusPoints
                // is pushed.
                cursor.Index += 4;
                 // The branch target is captured eight instructions ahead before anything is
                 // removed, so the insertions below do not shift it.
                 var pastFocusGain = cursor.Body.Instructions[cursor.Index + 8];
                    // The instruction after the focus load is replaced. The focus value is stored
                    // in local 3 and compared with MaxFocus, and the ble.s skips the gain when
                    // MaxFocus is less than or equal to the current points.
                    cursor.Remove();
                    //gets MaxFocus value, uses it if bigger than FocusPoints
                    cursor.Emit(Mono.Cecil.Cil.OpCodes.Stloc_S, (byte)3); 
                    cursor.Emit(Mono.Cecil.Cil.OpCodes.Ldloc_1);
                    cursor.Emit(Mono.Cecil.Cil.OpCodes.Ldfld, typeof(CharacterDummy).GetField("m_CharacterOverworld"));
                    cursor.Emit(Mono.Cecil.Cil.OpCodes.Ldfld, typeof(CharacterOverworld).GetField("m_CharacterStats"));
                    cursor.Emit(Mono.Cecil.Cil.OpCodes.Callvirt, typeof(CharacterStats).GetMethod("get_MaxFocus"));
                    cursor.Emit(Mono.Cecil.Cil.OpCodes.Ldloc_S,(byte)3);
                    cursor.Emit(Mono.Cecil.Cil.OpCodes.Ble_S, pastFocusGain);
            };

            IL.CharacterDummy.RespondToHit += (il) => {
                var cursor = new MonoMod.Cil.ILCursor(il);
                cursor.GotoNext(
                    x => x.MatchLdfld<CharacterDummy>("m_CharacterOverworld"),
                    x => x.MatchLdfld<CharacterOverworld>("m_CharacterStats"),
                    x => x.MatchLdfld<CharacterStats>("m_FocusPoints")
                );
                cursor.Index += 3;
                 // The same rewrite as the Discipline patch, except the dummy comes from local 24
                 // and the skip target is sixteen instructions ahead.
                 var pastFocusGain = cursor.Body.Instructions[cursor.Index + 16];
                    cursor.Remove();
                    //gets MaxFocus value, uses it if bigger than FocusPoints
                    cursor.Emit(Mono.Cecil.Cil.OpCodes.Stloc_S, (byte)3); 
                    cursor.Emit(Mono.Cecil.Cil.OpCodes.Ldloc_S,(byte)24);
                    cursor.Emit(Mono.Cecil.Cil.OpCodes.Ldfld, typeof(CharacterDummy).GetField("m_CharacterOverworld"));
                    cursor.Emit(Mono.Cecil.Cil.OpCodes.Ldfld, typeof(CharacterOverworld).GetField("m_CharacterStats"));
                    cursor.Emit(Mono.Cecil.Cil.OpCodes.Callvirt, typeof(CharacterStats).GetMethod("get_MaxFocus"));
                    cursor.Emit(Mono.Cecil.Cil.OpCodes.Ldloc_S,(byte)3);
                    cursor.Emit(Mono.Cecil.Cil.OpCodes.Ble_S, pastFocusGain);
            };

            On.EnemyDummy.SetAttackDecision += SetAttackDecisionModified;

            On.TownManager.CreateNewShopInventoryForPOI += CreateNewShopInventoryForPOIModified;

            On.TownManager.GetFilteredMarketAllItems += GetFilteredMarketAllItemsModified;
        }

        public void CreateNewShopInventoryForPOIModified(On.TownManager.orig_CreateNewShopInventoryForPOI orig, TownManager self, MiniHexInfo _poi, List<FTK_itembase.ID> _baseItems, List<int> _shopQuantities, List<TownManager.ShopType> _shops, bool _townMarket, bool _nightMarket, bool _dungeonMerch, string _marketLookup = "")
        {
            Logger.LogInfo(_townMarket);
            Logger.LogInfo(_nightMarket);
            Logger.LogInfo(_dungeonMerch);
            if (_dungeonMerch)
            {
                // Assumes at least three quantity entries. The list is mutated in place before
                // orig sees it, so a count of 2 at index 1 becomes 10.
                _shopQuantities[0] = 15;
                _shopQuantities[1] *= 5;
                _shopQuantities[2] *= 5;
                Logger.LogInfo("I Spy a Dungeon Merchant");                    
                foreach (int i in _shopQuantities)
                    {
                        Logger.LogInfo(i);
                    }
            }
            orig(self, _poi, _baseItems, _shopQuantities, _shops, _townMarket, _nightMarket, _dungeonMerch, _marketLookup);
        }

        /// <summary>
        /// Returns the ids of the current weapon's proficiencies whose table entry does not target
        /// All. The list is empty when every proficiency hits all targets.
        /// </summary>
        public List<FTK_proficiencyTable.ID> NoAOEAttack(EnemyDummy self)
        {
            Logger.LogInfo("Beginning Taunt Bypass");
            List<FTK_proficiencyTable.ID> proficiencies = self.m_EventListener.m_Weapon.GetProficiencyIDs();
            List<FTK_proficiencyTable.ID> validHits = new List<FTK_proficiencyTable.ID>();
            foreach (FTK_proficiencyTable.ID p in proficiencies)
            {
                FTK_proficiencyTable target = FTK_proficiencyTableDB.GetDB().GetEntry(p);
                if (target.m_Target != CharacterDummy.TargetType.All)
                {
                    validHits.Add(p);
                }
            }
            return validHits;
        }

        private EnemyAttackDecision SetAttackDecisionModified(On.EnemyDummy.orig_SetAttackDecision orig, EnemyDummy self)
        {
            // While anyone taunts, orig is never called. The enemy picks uniformly among its
            // non-All attacks, or gets an ID.None decision when none exist.
            if (EncounterSession.Instance.AnyPlayersTaunting())
            {
                var validHits = NoAOEAttack(self);
                FTK_proficiencyTable.ID attack = FTK_proficiencyTable.ID.None;
                if (validHits.Count > 0)
                {
                    Logger.LogInfo("Taunt-Compatible attack detected!");
                    attack = validHits[UnityEngine.Random.Range(0, validHits.Count)];
                }
                return new EnemyAttackDecision(attack);
            }
            else return orig(self);

        }


        public List<FTK_itembase> GetFilteredMarketAllItemsModified(On.TownManager.orig_GetFilteredMarketAllItems orig, TownManager self, int _level, bool _townMarket, bool _nightMarket, bool _dungeonMerch, bool _endDungeonFilter)
        {
            if (_dungeonMerch)
            {
                // Passes the dungeon flag into the town and night market slots as well.
                List<FTK_itembase> value = orig(self, _level, _dungeonMerch, _dungeonMerch, _dungeonMerch, _endDungeonFilter);

                FTKRandom rand = new FTKRandom();
                rand.ShuffleList(value);
                // Distinct keeps the first occurrence of each item in the shuffled order, so
                // duplicates collapse to whichever copy the shuffle placed first.
                value = value.Distinct().ToList();

                return value;
            }
            else
            {
                return orig(self, _level, _townMarket, _nightMarket, _dungeonMerch, _endDungeonFilter);
            }
            

        }
    }
}
