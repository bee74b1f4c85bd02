/*
 * Builds a new T from a response's key/value strings by reflection. Each public property is filled
 * either from one key or, for a non-array list, from several keys named by
 * PerseusProtocolKeyNameAttribute in Sequence order. GetConvertedValue reads a boolean through an
 * integer, and ConvertStringToSimpleTypeOrNull converts with TypeDescriptor converters in the
 * invariant culture. A missing key leaves the property at its default. A conversion failure
 * becomes an InvalidOperationException, which BindSimpleProperty logs and swallows but
 * BindCollectionProperty lets propagate.
 */
namespace Jalrobex.PerseusG3
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;

    using Jalrobex.PerseusInterfaces;

    /// <summary>
    /// Binds the key/value pairs of a device response to the properties of a new object.
    /// </summary>
    internal static class PropertyBinder
    {
        /// <summary>
        /// T needs a parameterless constructor. GetProperties returns only public properties, and a
        /// present key is written through SetValue, so such a property needs a setter.
        /// </summary>
        internal static T BindProperties<T>(this IDictionary<string, string> source)
            where T : new()
        {
            // Get the list of binded properties to iterate through.
            PropertyInfo[] boundProperties = typeof(T).GetProperties();

            // Create an instance of the object with those properties.
            object staticTypeObject = Activator.CreateInstance<T>();

            // Iterate through the properties.
            foreach (PropertyInfo property in boundProperties)
            {
                // For example, List<int> takes the collection path, while int[] and string take
                // the simple path.
                Type propertyType = property.PropertyType;
                // Arrays implement IList too, but have no Add, so an array-typed property takes
                // the single-key path.
                if (typeof(IList).IsAssignableFrom(propertyType) && !propertyType.IsArray)
                {
                    BindCollectionProperty(staticTypeObject, property, source);
                }
                else
                {
                    BindSimpleProperty(source, property, staticTypeObject);
                }
            }

            return (T)staticTypeObject;
        }

        private static void BindSimpleProperty(
            IDictionary<string, string> source,
            PropertyInfo property,
            object target)
        {
            try
            {
                Type propertyType = property.PropertyType;
                // The key is the first attribute's KeyName, or the property name when it has no
                // attribute.
                string sourceKeyName = DetermineSimplePropertyDataKeyName(property);

                // A null result means the key is absent, so the property keeps the value the
                // constructor gave it.
                object convertedValue = GetConvertedValue(source, propertyType, sourceKeyName);

                if (convertedValue != null)
                {
                    property.SetValue(target, convertedValue, null);
                }
            }
            catch (InvalidOperationException ex)
            {
                //This allows us to handle when the 'Probe exists, but no probe is connected'
                if (!ex.InnerException.ToString().Contains("No Probe"))
                {
                    // Failures whose inner exception text contains "No Probe" are dropped
                    // silently, and others are logged; either way the property keeps its default
                    // value.
                    EventLogger.LogMessage(ex.ToString(), System.Diagnostics.TraceLevel.Error);
                }
            }
        }

        private static object GetConvertedValue(IDictionary<string, string> source, Type targetType, string sourceName)
        {
            if (!source.ContainsKey(sourceName))
            {
                return null;
            }

            // The value is converted as an int and then compared with 1. "1" gives true, "0" or
            // "2" give false, and "true" fails the int conversion.
            bool isBoolean = targetType == typeof(bool);
            if (isBoolean)
            {
                targetType = typeof(int);
            }

            object convertedValue = ConvertStringToSimpleTypeOrNull(source[sourceName], targetType);
            if (isBoolean && convertedValue != null)
            {
                convertedValue = (int)convertedValue == 1; // true if boolean
            }

            return convertedValue;
        }

        private static void BindCollectionProperty(object target, PropertyInfo property, IDictionary<string, string> source)
        {
            Type collectionType = property.PropertyType;
            // The collection type must be generic, because its first type argument gives the item
            // type each key is converted to.
            Type collectionItemType = collectionType.GetGenericArguments()[0];

            object targetCollection = Activator.CreateInstance(collectionType);
            // The new list is assigned before it is filled, so the property holds an empty list
            // even when none of its keys are present.
            property.SetValue(target, targetCollection, null);

            var targetCollectionAsIList = targetCollection as IList;
            if (targetCollectionAsIList == null)
            {
                return;
            }

            // With attributes of Sequence 2 and 1, the Sequence 1 key is added first. A missing
            // key adds nothing, so later items move up one index.
            var itemAttributes = property.GetCustomAttributes(typeof(PerseusProtocolKeyNameAttribute), false)
                .Cast<PerseusProtocolKeyNameAttribute>()
                .OrderBy(attribute => attribute.Sequence);

            foreach (var itemAttribute in itemAttributes)
            {
                string sourceName = itemAttribute.KeyName;
                // Conversion errors are not caught here, so they leave the partly filled list on
                // the target and reach the caller of BindProperties.
                object convertedValue = GetConvertedValue(source, collectionItemType, sourceName);

                if (convertedValue != null)
                {
                    targetCollectionAsIList.Add(convertedValue);
                }
            }
        }

        private static string DetermineSimplePropertyDataKeyName(PropertyInfo property)
        {
            var keyNameAttrArray = property.GetCustomAttributes(typeof(PerseusProtocolKeyNameAttribute), false);
            if (keyNameAttrArray.Length == 0)
            {
                return property.Name;
            }

            var keyNameAttribute = keyNameAttrArray[0] as PerseusProtocolKeyNameAttribute;

            if (keyNameAttribute == null)
            {
                return property.Name;
            }

            return keyNameAttribute.KeyName;
        }

        /// <summary>
        /// Takes a string representation of a value and returns the same object using a given type. 
        /// </summary>
        /// <param name="value">string value</param>
        /// <param name="destinationType">type to convert to</param>
        /// <returns>if there is an error then it returns null. Else, it returns the value as the requested type./></returns>
        private static object ConvertStringToSimpleTypeOrNull(string value, Type destinationType)
        {
            // A string destination gets the text unchanged, and a null value stays null.
            if (value == null || destinationType.IsInstanceOfType(value))
            {
                return value;
            }

            // Nullable<int> is converted as int, so "5" becomes a boxed 5.
            Type underlyingType = Nullable.GetUnderlyingType(destinationType);
            if (underlyingType != null)
            {
                destinationType = underlyingType;
            }

            TypeConverter converter = TypeDescriptor.GetConverter(destinationType);
            // When the destination's converter cannot read a string, the string's own converter is
            // asked to ConvertTo the destination instead.
            bool canConvertFrom = converter.CanConvertFrom(value.GetType());
            if (!canConvertFrom)
            {
                converter = TypeDescriptor.GetConverter(value.GetType());
            }

            // With the invariant culture, "1.5" parses as one and a half on any machine's regional
            // settings.
            CultureInfo theCulture = CultureInfo.InvariantCulture;
            try
            {
                return canConvertFrom
                           ? converter.ConvertFrom(null, theCulture, value)
                           : converter.ConvertTo(null, theCulture, value, destinationType);
            }
            catch (Exception ex)
            {
                // The original error is kept as the inner exception, and BindSimpleProperty
                // inspects its text.
                throw new InvalidOperationException(
                    String.Format(
                        CultureInfo.CurrentCulture,
                        "Conversion from string to type '{0}' failed. See the inner exception for more information.",
                        destinationType.FullName),
                    ex);
            }
        }
    }
}
