/*
 * Reads attributes placed on enum members, finding each member by reflection through its name.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace IxleLia.Framework.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// A value whose ToString is not a single member name, such as a flag combination or an
        /// undefined number, finds no member and First throws.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var type = value.GetType();
            if(!type.IsEnum)
            {
                throw new InvalidOperationException("TEnum must be an enum type");
            }
            
            // Get the type member
            var member = type.GetMember(value.ToString()).First();
            
            // Get the description attribute with null default
            var attribute = member.GetCustomAttributes(typeof(DescriptionAttribute), false).Cast<DescriptionAttribute>().FirstOrDefault();
            
            // Either return the attributed description or the name of the member
            return attribute != null ? attribute.Description : value.ToString();
        }

        public static TAttribute GetAttribute<TAttribute>(this Enum value) where TAttribute : Attribute
        {
            var type = value.GetType();
            // GetName gives null for a value with no member, and the method then returns null;
            // SingleOrDefault throws when the attribute appears twice on one member.
            var name = Enum.GetName(type, value);
            if (name == null)
            {
                return default(TAttribute);
            }
            return type.GetField(name)
                .GetCustomAttributes(false)
                .OfType<TAttribute>()
                .SingleOrDefault();
        }
    }
}
