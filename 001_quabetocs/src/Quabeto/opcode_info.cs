/*
 * Pairs an IL opcode with the number of evaluation-stack values it pops and pushes.
 */
using System.Reflection.Emit;

namespace Quabeto
{
    public class opcode_info
    {
        public System.Reflection.Emit.OpCode op;
        public int stack_pop;
        public int stack_push;
        /// <summary>
        /// Stores the values as given, without checking the counts.
        /// </summary>
        public opcode_info(System.Reflection.Emit.OpCode op1, int pop, int push)
        {
            op = op1;
            stack_pop = pop;
            stack_push = push;
        }
    }
}
