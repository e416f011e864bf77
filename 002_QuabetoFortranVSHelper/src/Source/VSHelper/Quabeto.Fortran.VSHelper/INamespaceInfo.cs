/*
 * Contract for loading an assembly by file path, then reading its flattened namespace, type and
 * member entries by index.
 */
namespace Quabeto.Fortran.VSHelper
{
    public interface INamespaceInfo
    {
        bool InterrogateAssembly(string strFileName);
        int GetCount();
        int GetMethodCount(int count);
        string GetClassNameInfo(int count);
        string GetMethodInfo(int classCount, int methodCount);
        string GetNamespace(int count);
        int GetType(int count);
    }
}
