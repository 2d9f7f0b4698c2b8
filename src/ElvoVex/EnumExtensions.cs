/*
 * Returns the EnumDescription text of an enum value's member, or falls back to the value's
 * ToString name.
 */
using System;
using System.Reflection;

namespace ElvoVex
{
    public static class EnumExtensions
    {
        public static string ToDescription(this Enum enumeration)
        {
            var type = enumeration.GetType();
            var memInfo = type.GetMember(enumeration.ToString());
            if (memInfo != null && memInfo.Length > 0)
            {
                var attrs = memInfo[0].GetCustomAttributes(typeof (EnumDescription), false);
                if (attrs != null && attrs.Length > 0)
                    return ((EnumDescription) attrs[0]).Text;
            }
            // Flag combinations and undefined numbers match no member, so they also fall back to
            // their ToString text.
            return enumeration.ToString();
        }
    }
}
