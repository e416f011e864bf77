#pragma warning disable 109
#pragma warning disable 466, 649, 1522, 162, 219
using libc = ftn95lib.libc;
using intrinsics = ftn95lib.intrinsics;
using def = ftn95lib.def;
using @internal = ftn95lib.@internal;
using ISO_Fortran_binding = ftn95lib.ISO_Fortran_binding;
using ifcore = ftn95lib.ifcore;
using libgfortran = ftn95lib.libgfortran;
using math_cdecls = ftn95lib.math_cdecls;
namespace ftn95lib
{
public unsafe static partial class libgfortran
{
}
}
