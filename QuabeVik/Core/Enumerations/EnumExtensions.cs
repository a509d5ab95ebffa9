/*
 * Converts enum values to display text taken from their DisplayAttribute Description, falling back
 * to the member name, and converts that text back to a value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace QuabeVik.Core.Enumerations
{
    public static class EnumExtensions
    {
        public static string GetDescription(this Enum value)
        {
            // Finds the declared member named value.ToString(); an undefined or combined value
            // matches no member, so its ToString() text is returned.
            var displayAttribute = value.GetType().GetTypeInfo().DeclaredMembers.FirstOrDefault(i => i.Name == value.ToString())?.GetCustomAttribute<DisplayAttribute>();

            if (displayAttribute != null)
            {
                return displayAttribute.Description;
            }
            else
            {
                return value.ToString();
            }
        }

        public static IEnumerable<string> GetDescriptions(Type type)
        {
            var values = Enum.GetValues(type).Cast<Enum>();
            var descriptions = new List<string>();
            foreach (Enum value in values)
            {
                descriptions.Add(value.GetDescription());
            }

            return descriptions;
        }

        public static Enum GetEnumFromDescription(string description, Type enumType)
        {
            // Throws if two values share a description (ToDictionary) or if the description
            // matches no value (indexer).
            return Enum.GetValues(enumType).Cast<Enum>().ToDictionary(k => k.GetDescription(), v => v)[description];
        }
    }
}
