using System;

namespace GalteZo.DirectX10
{
    /// <summary>
    /// Marks a field that only pads a constant buffer to its size and is never read.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class UnusedFieldAttribute : Attribute
    {
    }
}
