/*
 * Reads the text of the first DescriptionAttribute on an enum member by reflection, finding the
 * field whose name matches the value's ToString output.
 */
using System;
using System.ComponentModel;
using System.Reflection;
namespace Extensions
{
    public static class EnumExtension
        {
        /// <summary>
        /// Return Enum description
        /// </summary>
        /// <param name="enumValue"></param>
        /// <returns></returns>
        public static string GetDescription(this Enum enumValue)
        {
            string description = string.Empty;
            // A combined flags value or an undefined number has no field of that name, so GetField
            // returns null and an empty string is returned instead.
            FieldInfo fieldInfo = enumValue.GetType().GetField(enumValue.ToString());
            if (null != fieldInfo)
            {
                var attributes = fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), true);
                if (attributes != null && attributes.Length > 0)
                    description = ((DescriptionAttribute)attributes[0]).Description;
            }
            return description;
        }
    }
 }
