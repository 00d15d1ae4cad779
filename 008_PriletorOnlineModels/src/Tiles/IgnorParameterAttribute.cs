using System;

namespace Priletor.Online.Models.Tiles
{
    /// <summary>
    /// Marker attribute for input properties that should not be transferred since only used in UI.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnorParameterAttribute : Attribute
    {
    }
}
