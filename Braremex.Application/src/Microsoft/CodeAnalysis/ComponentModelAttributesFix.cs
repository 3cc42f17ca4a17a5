/*
 * Declares internal copies of the attributes C# uses to record nullable reference annotations in
 * metadata, under the exact namespaces and names the language looks them up by. They only carry
 * data.
 */
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(
    AttributeTargets.Class |
    AttributeTargets.Property |
    AttributeTargets.Field |
    AttributeTargets.Event |
    AttributeTargets.Parameter |
    AttributeTargets.ReturnValue |
    AttributeTargets.GenericParameter,
    AllowMultiple = false,
    Inherited = false)
    ]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// A single flag is wrapped in a one-element array so readers always get an array; the
        /// array constructor keeps the given array itself without copying it.
        /// </summary>
        public NullableAttribute(byte a)
        {
            NullableFlags = new byte[] { a };
        }

        public NullableAttribute(byte[] a)
        {
            NullableFlags = a;
        }

        public readonly byte[] NullableFlags;
    }

    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Struct |
        AttributeTargets.Method |
        AttributeTargets.Interface |
        AttributeTargets.Delegate,
        AllowMultiple = false,
        Inherited = false)
    ]
    internal sealed class NullableContextAttribute : Attribute
    {
        public NullableContextAttribute(byte a)
        {
            Flag = a;
        }

        public readonly byte Flag;
    }
}
