// Replacement for MonoMod's HookGen: the On.* and IL.* hook classes that the plugin names, each hook handed on to Harmony.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using GridEditor;
using HarmonyLib;
using Mono.Cecil;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using MonoMod.HookGen;

namespace MonoMod.HookGen
{
    // A game method taking hooks by +=: an On hook becomes a Harmony prefix, an IL hook a transpiler.
    public class HookPoint
    {
        private static Harmony s_Harmony = new Harmony("MonoMod.HookGen");
        private static Dictionary<MethodBase, Delegate> s_Hooks = new Dictionary<MethodBase, Delegate>();

        // The method whose orig delegate is being called: its own body runs once, unhooked.
        [ThreadStatic]
        private static MethodBase s_Orig;

        private MethodInfo m_Method;

        // The method named "Type:Method".
        public HookPoint(string typeColonName)
        {
            m_Method = AccessTools.Method(typeColonName);
        }

        public static HookPoint operator +(HookPoint point, Delegate hook)
        {
            s_Hooks[point.m_Method] = hook;
            s_Harmony.Patch(point.m_Method, new HarmonyMethod(typeof(HookPoint), point.m_Method.ReturnType == typeof(void) ? nameof(PrefixVoid) : nameof(Prefix)));
            return point;
        }

        public static HookPoint operator +(HookPoint point, ILContext.Manipulator manipulator)
        {
            s_Hooks[point.m_Method] = manipulator;
            s_Harmony.Patch(point.m_Method, transpiler: new HarmonyMethod(typeof(HookPoint), nameof(Transpiler)));
            return point;
        }

        private static bool Prefix(MethodBase __originalMethod, object __instance, object[] __args, ref object __result)
        {
            if (s_Orig == __originalMethod)
            {
                s_Orig = null;
                return true;
            }
            Delegate hook = s_Hooks[__originalMethod];
            Delegate orig = Delegate.CreateDelegate(hook.Method.GetParameters()[0].ParameterType, (MethodInfo)__originalMethod);
            s_Orig = __originalMethod;
            __result = hook.DynamicInvoke(new[] { orig, __instance }.Concat(__args).ToArray());
            s_Orig = null;
            return false;
        }

        private static bool PrefixVoid(MethodBase __originalMethod, object __instance, object[] __args)
        {
            object result = null;
            return Prefix(__originalMethod, __instance, __args, ref result);
        }

        // Reads the method's body with Cecil, lets the manipulator edit it, and hands it back as Harmony's instructions.
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, ILGenerator generator, MethodBase original)
        {
            var body = ((MethodDefinition)ModuleDefinition.ReadModule(original.Module.FullyQualifiedName).LookupToken(original.MetadataToken)).Body;
            ((ILContext.Manipulator)s_Hooks[original])(new ILContext { Body = body });
            var labels = body.Instructions.ToDictionary(instruction => instruction, instruction => generator.DefineLabel());
            foreach (Instruction instruction in body.Instructions)
            {
                object operand = instruction.Operand switch
                {
                    Instruction target => labels[target],
                    MemberReference member => original.Module.ResolveMember(member.MetadataToken.ToInt32()),
                    VariableDefinition variable => (byte)variable.Index,
                    var given when instruction.OpCode.OperandType == Mono.Cecil.Cil.OperandType.ShortInlineI => Convert.ToSByte(given),
                    var given when instruction.OpCode.OperandType == Mono.Cecil.Cil.OperandType.ShortInlineVar => Convert.ToByte(given),
                    var given => given
                };
                yield return new CodeInstruction((System.Reflection.Emit.OpCode)typeof(System.Reflection.Emit.OpCodes).GetField(instruction.OpCode.Code.ToString()).GetValue(null), operand) { labels = { labels[instruction] } };
            }
        }
    }
}

namespace On
{
    public static class EnemyDummy
    {
        public delegate EnemyAttackDecision orig_SetAttackDecision(global::EnemyDummy self);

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
