namespace RALRIRO.Carbon.Shared
{
    using System;

    /// <summary>
    /// Mark a property or field for inclusion in serialized output.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class PropAttribute : Attribute
    {
        /// <summary>
        /// AllowMultiple is false, so a member has at most one of these, which fits the exact-type
        /// check in SerializeSimpleJoined.
        /// </summary>
        public PropAttribute()
        {
        }
    }

}
