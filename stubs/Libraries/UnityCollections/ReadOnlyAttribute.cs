// Stand-in for Unity.Collections.ReadOnlyAttribute (Unity's Collections package): a marker attribute.
using System;

namespace Unity.Collections
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }
}
