// Replacement for MonoMod's IL cursor: ILContext, ILCursor and the Match* extensions that the plugin calls,
// working on a method body read with Mono.Cecil.
using System;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace MonoMod.Cil
{
    public class ILContext
    {
        public delegate void Manipulator(ILContext il);

        public MethodBody Body;
    }

    public class ILCursor
    {
        public MethodBody Body;
        public int Index;

        public ILCursor(ILContext il)
        {
            Body = il.Body;
        }

        public Instruction Next => Body.Instructions[Index];

        // Moves before the first place from Index on where the instructions match the predicates in turn;
        // throws where there is none.
        public void GotoNext(params Func<Instruction, bool>[] predicates)
        {
            while (!predicates.Select((predicate, i) => predicate(Body.Instructions[Index + i])).All(matched => matched))
                Index++;
        }

        public void Remove() => Body.Instructions.RemoveAt(Index);

        // Inserts before Next; the operand is stored as given.
        public void Emit(OpCode opcode, object operand = null)
        {
            Instruction instruction = Instruction.Create(OpCodes.Nop);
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

        // The number that an instruction of the opcode family names, in its macro form (ldc.i4.m1, ldloc.2),
        // its short form or its long form; null for another opcode.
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

        private static bool MatchMember<T>(Instruction x, Code code, string name)
        {
            return x.OpCode.Code == code && x.Operand is MemberReference member
                && member.DeclaringType.FullName == typeof(T).FullName && member.Name == name;
        }
    }
}
