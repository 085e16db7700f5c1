/*
 * Reads an enum value's DescriptionAttribute by reflecting on its named field, falling back to a
 * new attribute holding the value's name; GetDescriptionString returns just the text.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace TorreLor.Extensions
{
    public static class EnumExtensions
    {
        public static DescriptionAttribute GetDescription(this Enum enumSubitem)
        {
            // A combined flags value or an undefined number has no field of that name, so GetField
            // returns null and the fallback is used.
            var fieldInfo = enumSubitem.GetType().GetField(enumSubitem.ToString());

            if (fieldInfo != null)
            {
                object[] attArray = fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);

                if (attArray.IsNotEmpty())
                {
                    return (DescriptionAttribute)attArray.FirstOrDefault();
                }
            }

            return new DescriptionAttribute(enumSubitem.ToString());
        }

        public static string GetDescriptionString(this Enum enumSubItem)
        {
            return enumSubItem.GetDescription().Description;
        }
    }
}
