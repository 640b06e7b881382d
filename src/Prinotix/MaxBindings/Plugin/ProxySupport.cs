/*
 * Bit flags, so Create | Load gives 3; Unknown, 0, means neither.
 */
using System;

namespace Prinotix.MaxBindings.Plugin
{
    [Flags]
    public enum ProxySupport
    {
        Unknown = 0,
        Create = 1,
        Load = 2
    }
}
