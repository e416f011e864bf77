using System.Reflection.Emit;

namespace Quabeto
{
    public class opcode_info
    {
        public System.Reflection.Emit.OpCode op;
        public int stack_pop;
        public int stack_push;
        public opcode_info(System.Reflection.Emit.OpCode op1, int s1, int s2)
        {
            op = op1;
            stack_pop = s1;
            stack_push = s2;
        }
    }
}
