/*
 * Sets a default root under the current user, then uses the adapter's overloads that take no root
 * against that root. One write instead names its root and full path, into a child of the default
 * root. Values are read back and listed with the subkeys, then one value is deleted and read
 * again.
 */
using System;
using DorteRo;

namespace RegistryExample
{
    /// <summary>
    /// Writes, reads, lists and deletes values under the current user's DorteRoExample\Settings.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            // Must come first: every overload below that takes no root acts on this key.
            RegistryAdapter.SetDefaultRoot(RegistryAdapter.CurrentUser, "DorteRoExample\\Settings");
            RegistryAdapter.Write("Name", "example");
            RegistryAdapter.Write("Count", 3);
            // Lands one level below the default root, so ListSubKey further down has a child to
            // report.
            RegistryAdapter.Write(RegistryAdapter.CurrentUser, "DorteRoExample\\Settings\\Child", "Name", "child");

            Console.WriteLine("Name = " + RegistryAdapter.ReadString("Name"));
            Console.WriteLine("Count = " + RegistryAdapter.Read("Count"));
            foreach (KeyValue value in RegistryAdapter.ListValues())
                Console.WriteLine("value: " + value.key + " = " + value.value);
            foreach (string subKey in RegistryAdapter.ListSubKey())
                Console.WriteLine("subkey: " + subKey);

            RegistryAdapter.Delete("Name");
            // A deleted value reads back as an empty string, so nothing appears between the
            // quotes.
            Console.WriteLine("Name after Delete = \"" + RegistryAdapter.ReadString("Name") + "\"");
        }
    }
}
