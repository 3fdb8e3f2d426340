/*
 * Renames the two child paths a key-value pair member is written under. The defaults are Key and
 * Value.
 */
using System;

namespace Ixmeno.Serialization.DefaultSerializers
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class KeyValuePairNamesAttribute : Attribute
    {
        public string Key { get; set; } = "Key";
        public string Value { get; set; } = "Value";
    }
}
