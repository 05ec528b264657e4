/*
 * Declares, as internal types, the attribute the C# compiler uses to mark embedded types and the
 * attribute that records nullable annotations as bytes in NullableFlags.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : Attribute
    {
        public EmbeddedAttribute() { }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte value)
        {
            // The single-byte form is wrapped in a one-element array, so readers of NullableFlags
            // get an array from either constructor.
            NullableFlags = new byte[] { value };
        }
        public NullableAttribute(byte[] value)
        {
            NullableFlags = value;
        }
    }
}
