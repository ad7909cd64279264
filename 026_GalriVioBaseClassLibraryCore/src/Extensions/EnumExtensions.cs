using System.Collections.Concurrent;
using System;
using System.Linq;
using System.Reflection;
using System.ComponentModel;

namespace GalriVio.BaseClassLibrary.Core.Extensions
{
    public static class EnumExtensions
    {
        private static readonly ConcurrentDictionary<string, string> DisplayNameCache = new();

        /// <summary>
        /// Retrieves the display name of an enum value from its Description attribute.
        /// </summary>
        public static string DisplayName(this Enum value)
        {
            // The full type name keeps equal member names in different enums from colliding.
            var key = $"{value.GetType().FullName}.{value}";
            return DisplayNameCache.GetOrAdd(key, x =>
            {
                // Use a lambda to provide the Func<string, string> for GetOrAdd  
                var memInfo = value.GetType().GetField(value.ToString());
                if (memInfo == null)
                {
                    return value.ToString(); // Fallback to string representation  
                }

                // Only the first Description is used.
                var attributes = (DescriptionAttribute[])memInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes.Length == 0)
                {
                    return value.ToString(); // Fallback to string representation  
                }
                return attributes[0].Description; // Return the description only  
            });
        }
    }
}
