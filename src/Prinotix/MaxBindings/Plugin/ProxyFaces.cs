/*
 * Holds how a proxy's face count is displayed, along with bounds and a default taken from the
 * display list's keys.
 */
namespace Prinotix.MaxBindings.Plugin;

using System;
using System.Linq;
using Prinotix.Generic;

[Serializable]
public struct ProxyFaces
{
    public ProxyFaces(ProxyDisplay display, SerializableDictionary<int, string> displayList)
    {
        Display = display;
        DisplayList = displayList;
        // Keys are taken in enumeration order, not sorted: keys 10, 100, 50 give min 10, max 100
        // and default 50.
        MinValue = displayList.Keys.Count > 0 ? displayList.Keys.ToArray()[0] : 0;
        MaxValue = displayList.Keys.Count > 1 ? displayList.Keys.ToArray()[1] : MinValue;
        // With one key, min, max and default all equal that key; with no keys, all three are zero.
        DefaultValue = displayList.Keys.Count > 0 ? displayList.Keys.ToArray().Last() : 0;
    }
    public ProxyDisplay Display { get; set; }
    public SerializableDictionary<int, string> DisplayList { get; set; }
    public int MaxValue { get; set; }
    public int MinValue { get; set; }
    public int DefaultValue { get; set; }
}
