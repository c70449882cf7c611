using System;

namespace GalteZo.Annotations
{
    /// <summary>
    /// Code-analysis marker: the marked parameter, field or return value is never null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.ReturnValue)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}
