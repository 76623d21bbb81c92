/*
 * Marker attribute with no data, allowed only on interfaces and not inherited.
 */
using System;

namespace GarreLix.Code.Generators
{
    [AttributeUsage(AttributeTargets.Interface, Inherited = false)]
    public sealed class IgnoredInterfaceAttribute : Attribute
    {
        public IgnoredInterfaceAttribute()
        {
        }
    }
}
