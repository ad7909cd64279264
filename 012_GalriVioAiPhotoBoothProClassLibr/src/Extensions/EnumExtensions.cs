/*
 * Returns an enum value's Description attribute text, or its member name when no such attribute
 * exists. Each result is cached in a shared thread-safe dictionary, so reflection runs only on the
 * first lookup per value.
 */
using System;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Reflection;

namespace GalriVio.AiPhotoBoothProClassLibrary.Extensions
{
    public static class EnumExtensions
    {
        private static readonly ConcurrentDictionary<string, string> DisplayNameCache = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// To get "Description" attribute value of any enum.
        /// </summary>
        public static string DisplayName(this Enum value)
        {
            // The enum's full type name is included in the key so that same-named members of
            // different enums don't share a cached entry.
            var key = $"{value.GetType().FullName}.{value.ToString()}";
            return DisplayNameCache.GetOrAdd(key, _ =>
            {
                DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetTypeInfo().GetField(value.ToString()).
                GetCustomAttributes(typeof(DescriptionAttribute), false);
                return attributes.Length != 0 ? attributes[0].Description : value.ToString();
            });
        }
    }
}
