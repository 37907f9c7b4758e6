// Stand-in for the outside SmartAssembly.Attributes library; it is not that library.
// The attribute only marks a type and does nothing.
using System;

namespace SmartAssembly.Attributes
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class DoNotObfuscateTypeAttribute : Attribute
    {
    }
}
