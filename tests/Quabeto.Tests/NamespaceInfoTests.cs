/*
 * Tests that NamespaceInfo reads an assembly from its file path and lists its namespaces, types
 * and members as numbered entries. Each entry is then queried by index for its namespace, its
 * name, a type code and member strings. Entries keys every entry by namespace and name, so the
 * tests look entries up instead of relying on their order. A file that is not a loadable assembly,
 * or one that does not exist, must make InterrogateAssembly return false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Quabeto.Fortran.VSHelper;
using Xunit;

namespace Quabeto.Tests
{
    public class NamespaceInfoTests
    {
        /// <summary>
        /// Maps "namespace/name" to the entry index; if a key repeats, the indexer keeps the later
        /// index.
        /// </summary>
        static Dictionary<string, int> Entries(NamespaceInfo info)
        {
            var entries = new Dictionary<string, int>();
            for (int i = 0; i < info.GetCount(); i++)
                entries[info.GetNamespace(i) + "/" + info.GetClassNameInfo(i)] = i;
            return entries;
        }

        [Fact]
        public void ListsTheNamespacesTypesAndMembersOfAnAssembly()
        {
            var info = new NamespaceInfo();
            Assert.True(info.InterrogateAssembly(typeof(Quabeto.Fortran.RTLibrary).Assembly.Location));
            var entries = Entries(info);
            // namespaces: top-level (under !!BASE!!) and nested (under their parent)
            Assert.Equal(7, info.GetType(entries["!!BASE!!/ftn95lib"]));
            Assert.Equal(7, info.GetType(entries["Quabeto/Fortran"]));
            // a class with its methods and fields, an enum with its members
            int rt = entries["Quabeto.Fortran/RTLibrary"];
            Assert.Equal(1, info.GetType(rt));
            var members = new List<string>();
            for (int m = 0; m < info.GetMethodCount(rt); m++)
                members.Add(info.GetMethodInfo(rt, m));
            // Methods come back as name, a bar, and a number, so the tests match the whole string.
            Assert.Contains("InitLibrary|0", members);
            Assert.Contains("DeAllocate|0", members);
            int colour = entries["Quabeto.Fortran/TextColour"];
            Assert.Equal(5, info.GetType(colour));
            // Member 0 of the enum is its first member, given as name and number after the bar.
            Assert.Equal("Black|13", info.GetMethodInfo(colour, 0));
        }

        [Fact]
        public void ATopLevelNamespaceWithTypesOnlyInNestedOnesIsStillABaseEntry()
        {
            // this helper's own types are all in Quabeto.Fortran.VSHelper
            var info = new NamespaceInfo();
            // This reads the helper's own assembly, whose types sit only in
            // Quabeto.Fortran.VSHelper, so the Quabeto base entry cannot come from a type of its
            // own.
            Assert.True(info.InterrogateAssembly(typeof(NamespaceInfo).Assembly.Location));
            var entries = Entries(info);
            Assert.Equal(7, info.GetType(entries["!!BASE!!/Quabeto"]));
            Assert.Equal(7, info.GetType(entries["Quabeto/Fortran"]));
        }

        [Fact]
        public void AFileThatIsNoAssemblyIsRefused()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "not an assembly");
            Assert.False(new NamespaceInfo().InterrogateAssembly(path));
            // The suffix names a file that was never created, so this covers a missing path as
            // well as a bad one.
            Assert.False(new NamespaceInfo().InterrogateAssembly(path + ".missing"));
            File.Delete(path);
        }
    }
}
