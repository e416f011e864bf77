using libc = ftn95lib.libc;

namespace ftn95lib
{
public unsafe static partial class libgfortran
{
}
}
