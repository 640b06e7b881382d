/*
 * Ties each Meta value to a MetaType through an attribute on its field, and reads it back by
 * finding the field whose name the value formats to.
 */
using System;
using System.Reflection;

namespace Prinotix.ImageStorage
{
    [AttributeUsage(AttributeTargets.Field)]
    sealed class MetaInfoAttribute : Attribute
    {
        public MetaInfoAttribute(MetaType storageType) => StorageType = storageType;
        public MetaType StorageType { get; }
    }

    static class MetaExtensions
    {
        public static MetaInfoAttribute GetInfo(this Meta m)
        {
            // A value not defined in Meta formats as a number, which matches no field, so null
            // comes back.
            var members = typeof(Meta).GetMember(m.ToString());
            return members != null && members.Length > 0
                ? (MetaInfoAttribute)Attribute.GetCustomAttribute(members[0], typeof(MetaInfoAttribute))
                : null;
        }
    }
}
