using System;
using System.Linq;

namespace Quabeto
{
    /// <summary>
    /// One function argument: the UDBK descriptors come first, then flags set while linking.
    /// </summary>
    public sealed class argument_description
    {
        // These are original descriptors from the UDBK
        public String name;
        public int rank;
        public int character_length;
        public bool uses_extents;

        // These are novel to the linking process
        public bool by_reference;
        public bool is_alternate_return;
        public bool is_character;
        public bool copied_reference;       // Local copy was made of array variable before .NET call
    }
}
