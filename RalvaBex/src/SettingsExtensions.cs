/*
 * Looks up the SettingsDescriptionAttribute on the property of settings class T whose name matches
 * a setting. It returns the attribute's text, or the setting name when no attribute is declared.
 */
using System;
using System.Configuration;
using System.Linq;
using System.ComponentModel;

namespace RalvaBex
{
    public static class SettingsExtensions
    {
        public static string AttributeDescription<T>(this SettingsProperty property)
        {

            var description = property.Name;
            // T must declare a public property named like the setting. Otherwise GetProperty
            // returns null and the call throws.
            var attributes = typeof(T).GetProperty(property.Name).GetCustomAttributes(typeof(SettingsDescriptionAttribute), false);
            if (attributes.Count() > 0)
            {
                description = ((SettingsDescriptionAttribute)attributes[0]).Description;
            }

            return description;
        }

        public static string AttributeDescription<T>(this SettingsPropertyValue propertyValue)
        {
            // The fallback reads the underlying property's name, while the lookup below uses the
            // value's name.
            var description = propertyValue.Property.Name;
            var attributes = typeof(T).GetProperty(propertyValue.Name).GetCustomAttributes(typeof(SettingsDescriptionAttribute), false);
            if (attributes.Count() > 0)
            {
                description = ((SettingsDescriptionAttribute)attributes[0]).Description;
            }

            return description;
        }

        public static bool HasAttributeDescription<T>(this SettingsPropertyValue propertyValue)
        {


            var attributes = typeof(T).GetProperty(propertyValue.Name).GetCustomAttributes(typeof(SettingsDescriptionAttribute), false);
            // True when at least one description attribute is declared on the property.
            return attributes.Count() > 0;
        }
    }
}
