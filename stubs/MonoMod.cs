// Replacement for MonoMod: the IL cursor and Match* extensions that the plugin calls, on a body read with Mono.Cecil,
// and HookPoint, which hands the HookGen classes' hooks on to Harmony.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Code = Mono.Cecil.Cil.Code;

namespace MonoMod.Cil;

public class ILContext
{
    public delegate void Manipulator(ILContext il);

    public Mono.Cecil.Cil.MethodBody Body;
}

public class ILCursor(ILContext il)
{
    public Mono.Cecil.Cil.MethodBody Body = il.Body;
    public int Index;

    public Instruction Next => Body.Instructions[Index];

    // Moves before the next instructions that match the predicates in turn; throws where there are none.
    public void GotoNext(params Func<Instruction, bool>[] predicates)
    {
        while (!predicates.Select((predicate, i) => predicate(Body.Instructions[Index + i])).All(matched => matched))
            Index++;
    }

    public void Remove() => Body.Instructions.RemoveAt(Index);

    // Inserts before Next; the operand is stored as given.
    public void Emit(OpCode opcode, object operand = null)
    {
        var instruction = Instruction.Create(OpCodes.Nop);
        instruction.OpCode = opcode;
        instruction.Operand = operand;
        Body.Instructions.Insert(Index++, instruction);
    }
}

public static class ILPatternMatching
{
    public static bool MatchLdcI4(this Instruction x, int value) => Value(x, "ldc.i4") == value;

    public static bool MatchLdloc(this Instruction x, int index) => Value(x, "ldloc") == index;

    public static bool MatchLdarg(this Instruction x, int index) => Value(x, "ldarg") == index;

    public static bool MatchLdfld<T>(this Instruction x, string name) => MatchMember<T>(x, Code.Ldfld, name);

    public static bool MatchCall<T>(this Instruction x, string name) => MatchMember<T>(x, Code.Call, name);

    public static bool MatchAdd(this Instruction x) => x.OpCode.Code == Code.Add;

    public static bool MatchMul(this Instruction x) => x.OpCode.Code == Code.Mul;

    // The number that an opcode of the family names in its macro (ldc.i4.m1, ldloc.2), short or long form; else null.
    private static int? Value(Instruction x, string family)
    {
        string name = x.OpCode.Name;
        if (name == family || name == family + ".s")
            return x.Operand is VariableDefinition variable ? variable.Index
                : x.Operand is ParameterDefinition parameter ? parameter.Sequence : Convert.ToInt32(x.Operand);
        if (name.StartsWith(family + "."))
            return name.EndsWith("m1") ? -1 : name[^1] - '0';
        return null;
    }

    private static bool MatchMember<T>(Instruction x, Code code, string name) => x.OpCode.Code == code
        && x.Operand is MemberReference member && member.DeclaringType.FullName == typeof(T).FullName && member.Name == name;
}

// A game method that takes hooks by +=: an On hook becomes a Harmony prefix, an IL hook a transpiler.
public class HookPoint(string typeColonName)
{
    private static Harmony s_Harmony = new("MonoMod.HookGen");
    private static Dictionary<MethodBase, Delegate> s_Hooks = new();

    // The method whose orig delegate is being called: its own body runs once, unhooked.
    [ThreadStatic]
    private static MethodBase s_Orig;

    private MethodInfo m_Method = AccessTools.Method(typeColonName);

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
        var hook = s_Hooks[__originalMethod];
        var orig = Delegate.CreateDelegate(hook.Method.GetParameters()[0].ParameterType, (MethodInfo)__originalMethod);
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

    // Lets the manipulator edit the method's body as Cecil reads it, and hands that back as Harmony's instructions.
    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, System.Reflection.Emit.ILGenerator generator, MethodBase original)
    {
        var body = ((MethodDefinition)ModuleDefinition.ReadModule(original.Module.FullyQualifiedName).LookupToken(original.MetadataToken)).Body;
        ((ILContext.Manipulator)s_Hooks[original])(new ILContext { Body = body });
        var labels = body.Instructions.ToDictionary(instruction => instruction, instruction => generator.DefineLabel());
        foreach (var instruction in body.Instructions)
        {
            object operand = instruction.Operand switch
            {
                Instruction target => labels[target],
                MemberReference member => original.Module.ResolveMember(member.MetadataToken.ToInt32()),
                VariableDefinition variable => (byte)variable.Index,
                var given when instruction.OpCode.Code == Code.Ldc_I4_S => (sbyte)given,
                var given => given
            };
            yield return new CodeInstruction((System.Reflection.Emit.OpCode)typeof(System.Reflection.Emit.OpCodes).GetField(instruction.OpCode.Code.ToString()).GetValue(null), operand) { labels = { labels[instruction] } };
        }
    }
}
