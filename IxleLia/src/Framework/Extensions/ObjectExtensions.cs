/*
 * Lenient conversions of boxed values, and reading each readable, non-indexed public property of
 * an object by name. Property getters are compiled once per runtime type into delegates and kept
 * in a locked dictionary, so later calls for that type skip reflection. GetPropertyValues pairs
 * each name with its value lazily, as the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace IxleLia.Framework.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Returns defaultValue when Convert cannot turn the value into a double, as with "abc"; a
        /// null value gives 0 from Convert, not defaultValue.
        /// </summary>
        public static double AsDoubleOrDefault(this object value, double defaultValue = 0)
        {
            try
            {
                return Convert.ToDouble(value);
            }
            catch (FormatException)
            {
            }
            catch (InvalidCastException)
            {
            }
            catch (OverflowException)
            {
            }

            return defaultValue;
        }

        /// <summary>
        /// A string must read true or false to convert; anything else falls back to defaultValue.
        /// </summary>
        public static bool AsBoolOrDefault(this object value, bool defaultValue = false)
        {
            try
            {
                return Convert.ToBoolean(value);
            }
            catch (FormatException)
            {
            }
            catch (InvalidCastException)
            {
            }
            catch (OverflowException)
            {
            }

            return defaultValue;
        }

        /// <summary>
        /// Only an actual string is returned; anything else, such as a number, gives defaultValue
        /// without calling ToString.
        /// </summary>
        public static string AsStringOrDefault(this object value, string defaultValue = "")
        {
            return (value is string)
                ? (string)value
                : defaultValue;
        }

        public static IEnumerable<KeyValuePair<string, object>> GetPropertyValues(this object instance)
        {
            if (instance == null) {
                throw new ArgumentNullException("instance");
            }

            var propertyDetails = GetPropertyDetails(instance.GetType());
            return EnumeratePropertyValues(instance, propertyDetails);
        }

        public static IEnumerable<string> GetPublicPropertyNames(this object instance)
        {
            return GetPropertyDetails(instance.GetType()).Select(d => d.Name);
        }

        /// <summary>
        /// An iterator, so each getter runs only when the caller reaches that pair.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, object>> EnumeratePropertyValues(
            object instance,
            IList<PropertyDetails> propertyDetails
        )
        {
            foreach (var details in propertyDetails)
            {
                yield return new KeyValuePair<string, object>(
                    details.Name,
                    details.GetValue(instance)
                );
            }
        }

        private static readonly Dictionary<Type, IList<PropertyDetails>> PropertyDetailsCache 
            = new Dictionary<Type, IList<PropertyDetails>>();

        /// <summary>
        /// The lock guards the shared dictionary; a type's list is built on first request and
        /// reused afterward.
        /// </summary>
        private static IList<PropertyDetails> GetPropertyDetails(Type type)
        {
            lock (PropertyDetailsCache)
            {
                if (!PropertyDetailsCache.ContainsKey(type))
                {
                    var details = CreatePropertyDetailsList(type);
                    PropertyDetailsCache.Add(type, details);
                }

                return PropertyDetailsCache[type];
            }
        }

        private static List<PropertyDetails> CreatePropertyDetailsList(Type type)
        {
            // Only readable public instance properties that are not indexers.
            return type
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(propertyInfo => propertyInfo.CanRead && 
                    (propertyInfo.GetGetMethod() != null) &&
                    (propertyInfo.GetGetMethod().GetParameters().Length == 0))
                .Select(propertyInfo => new PropertyDetails {
                    Name = propertyInfo.Name,
                    GetValue = CreatePropertyGetter(propertyInfo)
                })
                .ToList();
        }

        private class PropertyDetails
        {
            public string Name { get; set; }
            public Func<object, object> GetValue { get; set; }
        }

        /// <summary>
        /// Builds instance =&gt; (object)((DeclaringType)instance).Property and compiles it; a
        /// value-type result is boxed, and an instance of the wrong type fails the checked
        /// conversion with InvalidCastException.
        /// </summary>
        private static Func<object, object> CreatePropertyGetter(PropertyInfo propertyInfo)
        {
            var instance = Expression.Parameter(typeof(object), "instance");
            var lambda = Expression.Lambda<Func<object, object>>(
                Expression.ConvertChecked(
                    Expression.MakeMemberAccess(
                        Expression.ConvertChecked(
                            instance,
                            propertyInfo.DeclaringType
                        ),
                        propertyInfo
                    ),
                    typeof(object)
                ),
                instance
            );
            return lambda.Compile();
        }
    }
}
