/// <summary>
/// Holds one static Hashtable, null until some code assigns it.
/// </summary>
internal class globals {
    internal static System.Collections.Hashtable table;
}
