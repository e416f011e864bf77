/*
 * Prints a single notice that .NET 1.1 is unsupported, then exits.
 */
using System;
class dbk_link {
static public void Main(string[] args) {
 Console.WriteLine("FTN95 no longer supports .NET 1.1. You should update your scripts to use .NET 2");
 }
}
