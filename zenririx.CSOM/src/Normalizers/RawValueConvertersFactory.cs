/*
 * Picks and builds a field value converter for one of four converter kinds, finding converter
 * classes by reflection over the executing assembly. Each kind maps to a generic base class.
 * Classes whose direct base is a closed form of that base class are indexed by their
 * SPFieldValueByName and SPFieldValueType attributes into static, lock-guarded caches that all
 * factory instances share. GetFieldConverter looks a column up by name first, then by field type.
 * It constructs the match through a constructor that fits the value's runtime type, and falls back
 * to the kind's base class closed over object. When a context is given, a culture is built once
 * per factory from the web's regional settings and passed to every converter.
 */
using zenririx.CSOM.ColumnDataRetrievers.JSONModels;
using zenririx.CSOM.Normalizers.FieldValueProviders;
using zenririx.CSOM.Normalizers.FieldValues;
using zenririx.CSOM.Normalizers.FromRaw;
using zenririx.CSOM.Normalizers.FromRaw.LookupConverters;
using zenririx.CSOM.Normalizers.Set;
using zenririx.CSOM.Normalizers.SetSystemUpdate;
using zenririx.CSOM.Normalizers.ToRaw;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace zenririx.CSOM.Normalizers
{
    public partial class RawValueConvertersFactory
    {
        #region [ Public members ]

        /// <summary>
        /// Kind of converter this factory builds; it selects the base class in m_Converters and the
        /// per-kind entries in each cache.
        /// </summary>
        private ConverterTypes m_ConverterType;
        /// <summary>
        /// When true, converters are constructed with a (value, CultureInfo) signature instead of
        /// (value). The Set kind always needs it, and supplying a context turns it on for any kind.
        /// </summary>
        private bool m_ContextRequired = false;
        private ClientContext m_Context;
        /// <summary>
        /// Culture handed to converters. It stays null unless a context was passed to the
        /// constructor, so Set converters built without a context receive null and fall back to
        /// their own default.
        /// </summary>
        private CultureInfo m_Culture;

        /// <summary>
        /// No context is given here, so no culture is calculated and m_Culture stays null even for
        /// the Set kind.
        /// </summary>
        public RawValueConvertersFactory(ConverterTypes converterType)
        {
            m_ConverterType = converterType;
            if (converterType == ConverterTypes.Set)
            {
                m_ContextRequired = true;
            }
        }
        /// <summary>
        /// Overload resolution sends calls that pass only a kind to the one-argument constructor,
        /// so this one runs only when a context argument is written, even a null one. A non-null
        /// context triggers CalculateCulture and forces the culture-taking constructor path for
        /// every kind, not only Set.
        /// </summary>
        public RawValueConvertersFactory(ConverterTypes converterType, ClientContext context = null)
        {
            m_ConverterType = converterType;
            m_ContextRequired = converterType == ConverterTypes.Set;
            if (context != null)
            {
                this.m_Context = context;
                this.m_Culture = this.CalculateCulture(context);
                m_ContextRequired = true;
            }
        }

        public ClientContext Context
        {
            get => this.m_Context;
            private set => this.m_Context = value;
        }
        #endregion

        #region [ Private members ]

        /// <summary>
        /// Per kind, the converter classes found in the assembly. The stored value is the deferred
        /// LINQ query itself, so each enumeration rescans the assembly's types; the two lookup
        /// caches below enumerate it once per kind while they are being built.
        /// </summary>
        private static Dictionary<ConverterTypes, IEnumerable<Type>> m_Cache_ConverterSupportedTypes = new Dictionary<ConverterTypes, IEnumerable<Type>>();
        /// <summary>
        /// Maps each kind to the open generic base class its converters must derive from directly.
        /// The same base class, closed over object, serves as the fallback converter.
        /// </summary>
        private static Dictionary<ConverterTypes, Type> m_Converters = new Dictionary<ConverterTypes, Type>
        {
            { ConverterTypes.ToRaw, typeof(BaseToRawValueConverter<>) },
            { ConverterTypes.FromRaw, typeof(BaseFromRawValueConverter<>) },
            { ConverterTypes.Set, typeof(BaseSetValueConverter<>) },
            { ConverterTypes.SetSystemUpdate, typeof(BaseSetSystemUpdateValueConverter<>) }
        };
        /// <summary>
        /// Per kind, maps an SPFieldValueType name to its converter class; the map is built on the
        /// first lookup for that kind.
        /// </summary>
        private static Dictionary<ConverterTypes, Dictionary<string, Type>> m_Cache_ConverterTypeByFieldType = new Dictionary<ConverterTypes, Dictionary<string, Type>>();
        /// <summary>
        /// Per kind, maps an SPFieldValueByName column name to its converter class; built on first
        /// use, like the field-type cache.
        /// </summary>
        private static Dictionary<ConverterTypes, Dictionary<string, Type>> m_Cache_ConverterTypeByFieldName = new Dictionary<ConverterTypes, Dictionary<string, Type>>();


        private CultureInfo Culture
        {
            get => m_Culture;
            set => m_Culture = value;
        }
        private static IEnumerable<Type> GetSupportedConverterTypes(ConverterTypes converter)
        {
            IEnumerable<Type> result;
            lock (m_Cache_ConverterSupportedTypes)
            {
                if (!m_Cache_ConverterSupportedTypes.TryGetValue(converter, out result))
                {
                    // Only a type whose immediate base is a closed form of the kind's base generic
                    // matches, e.g. BooleanSetValueConverter : BaseSetValueConverter<bool?> for
                    // Set. A class that derives from another converter class is not picked up.
                    result = from a in Assembly.GetExecutingAssembly().GetTypes() where a.BaseType != null && a.BaseType.IsGenericType && a.BaseType.GetGenericTypeDefinition() == m_Converters[converter] select a;
                    m_Cache_ConverterSupportedTypes.Add(converter, result);
                }
            }
            return result;

        }
        private static Type GetConverterByFieldTypeNameActivator(ConverterTypes converter, string fieldType)
        {
            Dictionary<string, Type> dictionary;
            Type result = null;
            // Building inside the lock keeps concurrent first calls from both building a map for
            // the same kind. GetSupportedConverterTypes takes its own lock while this one is held.
            lock (m_Cache_ConverterTypeByFieldType)
            {
                if (!m_Cache_ConverterTypeByFieldType.TryGetValue(converter, out dictionary))
                {
                    IEnumerable<Type> supportedConverterTypes = GetSupportedConverterTypes(converter);
                    dictionary = new Dictionary<string, Type>();
                    foreach (Type t in supportedConverterTypes)
                    {
                        // inherit is false, so only attributes declared on the class itself count.
                        // A class may carry several attributes and is registered under each name.
                        foreach (object attribute in t.GetCustomAttributes(typeof(SPFieldValueTypeAttribute), false))
                        {
                            SPFieldValueTypeAttribute spfieldValueTypeAttribute = attribute as SPFieldValueTypeAttribute;
                            if (spfieldValueTypeAttribute != null && !string.IsNullOrEmpty(spfieldValueTypeAttribute.FieldType))
                            {
                                // Indexer assignment, not Add: if two classes register the same
                                // field type, the one enumerated last replaces the earlier one
                                // without an error.
                                dictionary[spfieldValueTypeAttribute.FieldType] = t;
                            }
                        }
                    }
                    m_Cache_ConverterTypeByFieldType[converter] = dictionary;
                }
                Type converter2;
                // fieldType must be non-null, because Dictionary.TryGetValue throws
                // ArgumentNullException on a null key. An unregistered name leaves the result
                // null.
                if (dictionary.TryGetValue(fieldType, out converter2))
                {
                    result = converter2;
                }
            }
            return result;
        }
        private static Type GetConverterByFieldNameActivator(ConverterTypes converter, string fieldName)
        {
            Dictionary<string, Type> dictionary;
            Type converter2 = null;
            lock (m_Cache_ConverterTypeByFieldName)
            {
                if (!m_Cache_ConverterTypeByFieldName.TryGetValue(converter, out dictionary))
                {
                    IEnumerable<Type> supportedConverterTypes = GetSupportedConverterTypes(converter);
                    dictionary = new Dictionary<string, Type>();
                    foreach (Type t in supportedConverterTypes)
                    {
                        foreach (object attribute in t.GetCustomAttributes(typeof(SPFieldValueByNameAttribute), false))
                        {
                            SPFieldValueByNameAttribute spfieldValueByNameAttribute = attribute as SPFieldValueByNameAttribute;
                            if (spfieldValueByNameAttribute != null && !string.IsNullOrEmpty(spfieldValueByNameAttribute.FieldName))
                            {
                                // The same overwrite rule as the field-type cache applies: for a
                                // duplicate column name, the class enumerated last is kept.
                                dictionary[spfieldValueByNameAttribute.FieldName] = t;
                            }
                        }
                    }
                    m_Cache_ConverterTypeByFieldName[converter] = dictionary;
                }
                Type typeFound;
                if (dictionary.TryGetValue(fieldName, out typeFound))
                {
                    converter2 = typeFound;
                }
            }
            return converter2;
        }

        /// <summary>
        /// The name lookup comes first, so a class registered for a specific column wins over the
        /// class registered for that column's field type. fieldName and fieldType must both be
        /// non-null because each is used as a dictionary key. jsonFieldInfo is attached only after
        /// construction, so converter constructors cannot see it.
        /// </summary>
        public ISPFieldValueConverter GetFieldConverter(string fieldType, string fieldName, object value, string jsonFieldInfo = null)
        {
            ISPFieldValueConverter spfieldValueConverter = null; Type converterType = GetConverterByFieldNameActivator(m_ConverterType, fieldName);
            if (converterType == null)
            {
                converterType = GetConverterByFieldTypeNameActivator(m_ConverterType, fieldType);
            }
            if (converterType != null)
            {
                // A null value has no runtime type to match a constructor against. It goes instead
                // to the overload that looks for a constructor with default-valued parameters.
                if (value != null)
                {
                    spfieldValueConverter = GetInstanceOfType(value, converterType);
                }
                else
                {
                    spfieldValueConverter = GetInstanceOfType(converterType);
                }
            }
            // Reached when no class is registered, or when the chosen class has no fitting
            // constructor. The kind's base class closed over object, e.g.
            // BaseSetValueConverter<object> for Set, takes the value instead.
            if (spfieldValueConverter == null)
            {
                GetInstanceOfType(value, ref spfieldValueConverter);
            }
            spfieldValueConverter.SetJsonFieldInfo(jsonFieldInfo);
            return spfieldValueConverter;
        }
        /// <summary>
        /// Looks up a public constructor whose parameters fit the value's runtime type, plus a
        /// CultureInfo when m_ContextRequired is set. A boxed nullable arrives as its underlying
        /// type, so a DateTime? with a value is matched against a DateTime parameter. Returns null
        /// when no such constructor exists, which lets GetFieldConverter fall back.
        /// </summary>
        private ISPFieldValueConverter GetInstanceOfType(object parameter, Type converterType)
        {
            ISPFieldValueConverter spfieldValueConverter = null; ConstructorInfo constructorInfo = null;

            bool flag = m_ContextRequired;
            if (flag)
            {
                constructorInfo = converterType.GetConstructor(new Type[]
                {
                    parameter.GetType(),
                    typeof(CultureInfo)
                });
                if (constructorInfo != null)
                {
                    spfieldValueConverter = (ISPFieldValueConverter)constructorInfo.Invoke(new object[]
                    {
                        parameter,
                        this.Culture
                    });
                }
            }
            else
            {
                constructorInfo = converterType.GetConstructor(new Type[]
                {
                    parameter.GetType()
                });
                if (constructorInfo != null)
                {
                    spfieldValueConverter = (ISPFieldValueConverter)constructorInfo.Invoke(new object[]
                    {
                        parameter
                    });
                }
            }
            return spfieldValueConverter;
        }
        private ISPFieldValueConverter GetInstanceOfType(Type converterType)
        {
            ISPFieldValueConverter spfieldValueConverter = null;
            // Takes the first public constructor that has at least one parameter with a default
            // value. Invoke does not fill in defaults, so that constructor must take exactly the
            // one or two arguments passed below, or Invoke throws TargetParameterCountException.
            ConstructorInfo constructorInfo = converterType.GetConstructors().FirstOrDefault(x => x.GetParameters().Any(p => p.HasDefaultValue));
            if (constructorInfo != null)
            {
                bool flag = this.m_ContextRequired;
                if (flag)
                {
                    spfieldValueConverter = (ISPFieldValueConverter)constructorInfo.Invoke(new object[]
                    {
                        null,
                        this.Culture
                    });
                }
                else
                {
                    // new object[1] is a single null argument.
                    spfieldValueConverter = (ISPFieldValueConverter)constructorInfo.Invoke(new object[1]);
                }
            }
            return spfieldValueConverter;
        }
        private void GetInstanceOfType(object parameter, ref ISPFieldValueConverter result)
        {
            // Closes the kind's base generic over object and builds it with the same argument
            // shapes as the reflection paths; a null parameter is passed through as a null
            // argument.
            Type type = m_Converters[m_ConverterType].MakeGenericType(new Type[] { typeof(object) });
            result = ((this.m_ContextRequired) ? ((ISPFieldValueConverter)Activator.CreateInstance(type, new object[]
            {
                parameter,
                Culture
            })) : ((ISPFieldValueConverter)Activator.CreateInstance(type, new object[]
            {
                parameter
            })));
        }
        /// <summary>
        /// Builds a writable copy of the invariant culture and overlays the web's decimal and group
        /// separators and its short date order.
        /// </summary>
        private CultureInfo CalculateCulture(ClientContext context)
        {
            this.LoadRegionalSettings(context);
            RegionalSettings regionalSettings = context.Web.RegionalSettings;
            // InvariantCulture and its format objects are read-only. Clone returns writable
            // copies, which is why each format object is cloned before its separators are changed.
            CultureInfo cultureInfo = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            NumberFormatInfo nf = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            // One decimal separator is used for plain numbers, percentages and currency; the next
            // line does the same for the group separator.
            nf.NumberDecimalSeparator = nf.PercentDecimalSeparator = nf.CurrencyDecimalSeparator = regionalSettings.DecimalSeparator;
            nf.NumberGroupSeparator = nf.PercentGroupSeparator = nf.CurrencyGroupSeparator = regionalSettings.ThousandSeparator;
            DateTimeFormatInfo dateTimeFormatInfo = (DateTimeFormatInfo)CultureInfo.InvariantCulture.DateTimeFormat.Clone();
            // DateFormat sets the order of the short date pattern: 0 gives year-month-day, 1 gives
            // month-day-year, 2 gives year-day-month, and any other value falls back to
            // month-day-year. With DateFormat 0 and DateSeparator "-", ShortDatePattern becomes
            // "yyyy-MM-dd".
            bool flag = regionalSettings.DateFormat == 0;
            if (flag)
            {
                dateTimeFormatInfo.ShortDatePattern = "yyyy" + regionalSettings.DateSeparator + "MM" + regionalSettings.DateSeparator + "dd";
            }
            else
            {
                flag = (regionalSettings.DateFormat == 1);
                if (flag)
                {
                    dateTimeFormatInfo.ShortDatePattern = "MM" + regionalSettings.DateSeparator + "dd" + regionalSettings.DateSeparator + "yyyy";
                }
                else
                {
                    flag = (regionalSettings.DateFormat == 2);
                    if (flag)
                    {
                        dateTimeFormatInfo.ShortDatePattern = "yyyy" + regionalSettings.DateSeparator + "dd" + regionalSettings.DateSeparator + "MM";
                    }
                    else
                    {
                        dateTimeFormatInfo.ShortDatePattern = "MM" + regionalSettings.DateSeparator + "dd" + regionalSettings.DateSeparator + "yyyy";
                    }
                }
            }
            // Only the number formats and the short date pattern differ from invariant; time
            // patterns, month names and everything else still come from InvariantCulture.
            cultureInfo.NumberFormat = nf;
            cultureInfo.DateTimeFormat = dateTimeFormatInfo;
            return cultureInfo;
        }
        #endregion
    }
}
