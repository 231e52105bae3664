/*
 * Exposes one static string-to-integer dictionary field, visible across this assembly.
 */
using System.Collections.Generic;

internal class StringSwitchCache
{

internal static Dictionary<string, int> Lookup;
}
