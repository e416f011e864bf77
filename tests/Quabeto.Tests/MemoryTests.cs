/*
 * Calls the runtime's allocation entry points directly with raw pointers, as compiled code does,
 * and checks fill patterns, STAT= handling and the RuntimeException messages. Each test frees what
 * it allocates with the matching call: DeAllocate, TempFree, PseudoStackFree, __Delete, free, or
 * ReturnStorage and ReturnMemory.
 */
using System;
using Quabeto.Fortran;
using Xunit;

namespace Quabeto.Tests
{
    // ALLOCATE/DEALLOCATE, temporaries and the C heap, as compiled code calls them.
    public unsafe class MemoryTests
    {
        [Theory]
        [InlineData(8)]
        [InlineData(10)]
        [InlineData(2)]
        public void AllocateCFillsTheBlockWithTheUndefinedPattern(int size)
        {
            int stat = 0;
            byte* p = (byte*)RTLibrary.AllocateC(size, &stat, 0x80808080u);
            // Even a 2-byte request is checked over 4 bytes, so the block must hold at least four
            // bytes of the pattern.
            for (int i = 0; i < Math.Max(size, 4); i++)
                Assert.Equal(0x80, p[i]);
            RTLibrary.DeAllocate(p, &stat);
            // The long overload, with no STAT and a zero third argument, must still give 0x80 in
            // the last byte.
            p = (byte*)RTLibrary.AllocateC((long)size, null, 0UL);
            Assert.Equal(0x80, p[size - 1]);
            RTLibrary.DeAllocate(p, null);
            // None of these calls sets STAT, so it is still 0.
            Assert.Equal(0, stat);
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(false, true)]
        [InlineData(true, false)]
        [InlineData(true, true)]
        public void AllocatingAnAllocatedVariableIsError432(bool wide, bool withStat)
        {
            int stat = 0;
            int* s = withStat ? &stat : null;
            // The third argument is the variable's current content; the undefined pattern lets
            // this first call allocate 16 bytes.
            void* p = wide ? RTLibrary.Allocate(16L, null, 0x8080808080808080UL) : RTLibrary.Allocate(16, null, 0x80808080u);
            *(long*)p = 5;
            RuntimeException e = null;
            void* q = null;
            try
            {
                // The variable now holds p in the wide case or 0x1000 in the other, so this call
                // counts as a second ALLOCATE.
                q = wide ? RTLibrary.Allocate(16L, s, (ulong)p) : RTLibrary.AllocateC(16, s, 0x1000u);
            }
            catch (RuntimeException x)
            {
                e = x;
            }
            // Without STAT= the call throws error 432; with STAT= nothing is thrown, STAT becomes
            // 1 and the existing address is returned.
            Assert.Equal(withStat ? null : "432: ALLOCATABLE object has already been ALLOCATEd", e?.Message);
            Assert.Equal(withStat ? 1 : 0, stat);
            Assert.True(q == (withStat ? (wide ? p : (void*)0x1000) : null));   // with STAT= the variable keeps its block
            RTLibrary.DeAllocate(p, s);
        }

        [Fact]
        public void AllocateFailsWith408OrStat()
        {
            int stat = 0;
            // long.MaxValue bytes cannot be obtained: with STAT the result is null and STAT is 1,
            // and without STAT error 408 is thrown.
            Assert.True(RTLibrary.Allocate(long.MaxValue, &stat, 0UL) == null);
            Assert.Equal(1, stat);
            Assert.Equal("408: ALLOCATE was unable to obtain sufficient storage",
                Assert.Throws<RuntimeException>(() => RTLibrary.Allocate(long.MaxValue, null, 0UL)).Message);
        }

        [Fact]
        public void TemporariesAndThePseudoStack()
        {
            int* t = (int*)RTLibrary.TempAlloc(40);
            int* u = (int*)RTLibrary.PseudoStackAlloc(40);
            t[9] = 1;
            u[9] = 2;
            Assert.Equal(3, t[9] + u[9]);
            RTLibrary.PseudoStackFree(u);
            RTLibrary.TempFree(t);
            // A negative size for a temporary raises error 199.
            Assert.Equal("199: Run out of heap space", Assert.Throws<RuntimeException>(() => RTLibrary.TempAlloc(-1)).Message);
        }

        [Fact]
        public void NewDeleteAndTheCHeap()
        {
            long* n = (long*)RTLibrary1.__New(8);
            *n = long.MaxValue;
            RTLibrary1.__Delete(n);
            sbyte* s = (sbyte*)RTLibrary1.malloc(3);
            s[0] = (sbyte)'o';
            s[1] = (sbyte)'k';
            s[2] = 0;
            // Growing the block to 100000 bytes keeps the "ok" text, and the last byte of the new
            // size can be written.
            s = (sbyte*)RTLibrary1.realloc(s, 100000);
            s[99999] = 1;
            Assert.Equal("ok", new string(s));
            RTLibrary1.free(s);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void GetMemoryHandsBackAnInteger4AddressOrMinusOne(bool storage)
        {
            // An address above 2 GB does not fit in the INTEGER*4: the block is freed and -1 comes back.
            int addr = 0, n = 16;
            if (storage)
                RTLibrary1.GetStorage(&addr, &n);
            else
                RTLibrary1.GetMemory(&addr, &n);
            // 0 would mean nothing was stored; -1 ends the test early because the address cannot
            // be used.
            Assert.NotEqual(0, addr);
            if (addr == -1)
                return;
            *(int*)new IntPtr(addr) = 7;
            n = 32;
            if (storage)
                RTLibrary1.ResizeStorage(&addr, &n);
            else
                RTLibrary1.ResizeMemory(&addr, &n);
            // Resizing from 16 to 32 bytes keeps the first INTEGER, even when the address held in
            // addr changes.
            Assert.Equal(7, *(int*)new IntPtr(addr));
            if (storage)
                RTLibrary1.ReturnStorage(&addr);
            else
                RTLibrary1.ReturnMemory(&addr);
        }
    }
}
