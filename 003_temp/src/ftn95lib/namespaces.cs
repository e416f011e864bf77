// The generated files name these classes in `using` aliases; nothing in them is used.
namespace ftn95lib
{
public unsafe static partial class libc { }
public unsafe static partial class def { }
public unsafe static partial class @internal { }
public unsafe static partial class ISO_Fortran_binding { }
public unsafe static partial class ifcore { }
public unsafe static partial class math_cdecls { }
}
