/*
 * Four placeholder types for data-connector lookups, multi-lookups, images and locations each read
 * parts of the converted FieldValue that FieldPlaceHolderContext.Evaluate stores. Each property
 * carries a PlaceHolderContextDefinition attribute. The base GetFieldProperty picks the property
 * whose attribute key forms the placeholder's suffix, so a key such as "[[Field_Value]]" reads
 * LookupValue. Every getter casts FieldValue with "as", so a value of another type gives null
 * instead of an exception. Each type overrides IsEmpty with its own rule for emptiness. The image
 * type also passes the item id to its URL after evaluation and on every URL read.
 */
using System;
using System.Linq;
using System.Text;
using zenririx.PartnerPortal.Shared;
using zenririx.CSOM.Normalizers;
using zenririx.CSOM.Normalizers.FieldValues;
using zenririx.PartnerPortal.Shared.ImageField;
using zenririx.SPApps.Common.ServerExpressions.FieldsInfo;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.FieldsPlaceholders
{
    #region DataConnectorFieldPlaceHolder

    /// <summary>
    /// Плейсхолдер-переменная для Lookup
    /// </summary>
    [SPFieldValueType("DataConnector")]
    public class DataConnectorFieldPlaceHolder : FieldPlaceHolderContext
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="key">ключ</param>
        /// <param name="fieldInfo">информация о поле</param>
        public DataConnectorFieldPlaceHolder(string key, FieldInfo fieldInfo) : base(key, fieldInfo)
        {
        }

        /// <summary>
        /// Ключ Lookup
        /// </summary>
        [PlaceHolderContextDefinition("Key", Key = "Key")]
        public object LookupKey
        {
            get
            {
                // A FieldValue that is not a DataConnectorFieldLookupValue, including null, makes
                // this getter return null.
                var fldValue = FieldValue as DataConnectorFieldLookupValue;
                return fldValue?.LookupId;
            }
        }

        /// <summary>
        /// Значение Lookup
        /// </summary>
        [PlaceHolderContextDefinition("Value", Key = "Value")]
        public object LookupValue
        {
            get
            {
                var fldValue = FieldValue as DataConnectorFieldLookupValue;
                return fldValue?.LookupValue;
            }
        }

        /// <summary>
        /// Проверка на пустое значение
        /// </summary>
        public override object IsEmpty
        {
            get
            {
                var lookupValue = FieldValue as DataConnectorFieldLookupValue;
                // Only LookupId decides emptiness, so a value that has display text but an empty
                // id still counts as empty.
                return lookupValue == null || string.IsNullOrEmpty(lookupValue.LookupId);
            }
        }
    }
    #endregion

    #region DataConnectorMultiFieldPlaceHolder

    /// <summary>
    /// Плейсхолдер-переменная для MultiLookup
    /// </summary>
    [SPFieldValueType("DataConnectorMulti")]
    public class DataConnectorMultiFieldPlaceHolder : FieldPlaceHolderContext
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="key">ключ</param>
        /// <param name="fieldInfo">информация о поле</param>
        public DataConnectorMultiFieldPlaceHolder(string key, FieldInfo fieldInfo) : base(key, fieldInfo)
        {
        }

        /// <summary>
        /// Разделитель
        /// </summary>
        private static string _separator = ",";

        /// <summary>
        /// Гет значения для приведения к мульти-лукапу
        /// </summary>
        /// <returns>Мульти-лукап</returns>
        private DataConnectorFieldLookupValue[] GetMultiLookupValue() => FieldValue as DataConnectorFieldLookupValue[];

        /// <summary>
        /// Ключи мульти-лукапа
        /// </summary>
        [PlaceHolderContextDefinition("Key", Key = "Key")]
        public object LookupKey
        {
            get
            {
                string retVal = null;
                // The array is fetched again for each use; null and zero-length arrays both leave
                // the result null rather than an empty string.
                if (GetMultiLookupValue() != null && GetMultiLookupValue().Length > 0)
                {
                    // Ids are joined with a plain comma and no space, for example ids "1" and "2"
                    // give "1,2"; an item with a null id adds an empty entry, as in "1,,2".
                    retVal = string.Join(_separator, GetMultiLookupValue().Select(l => l.LookupId));
                }
                return retVal;
            }
        }

        /// <summary>
        /// Значения отдельных элементов мульти-лукапа
        /// </summary>
        [PlaceHolderContextDefinition("Value", Key = "Value")]
        public object LookupValue
        {
            get
            {
                string retVal = null;
                // Mirrors LookupKey, so the n-th entry of the key list and the n-th entry of this
                // list come from the same lookup item.
                if (GetMultiLookupValue() != null && GetMultiLookupValue().Length > 0)
                {
                    // Display values that contain commas are not escaped, so the joined text
                    // cannot be split back reliably.
                    retVal = string.Join(_separator,
                        GetMultiLookupValue().Select(l => l.LookupValue));
                }
                return retVal;
            }
        }

        /// <summary>
        /// Проверка на пустое значение
        /// </summary>
        public override object IsEmpty => GetMultiLookupValue() == null
            || GetMultiLookupValue().Length == 0
            || GetMultiLookupValue().All(v=>string.IsNullOrEmpty(v.LookupId));
    }

    #endregion

    #region ImageFieldPlaceHolder

    /// <summary>
    /// Плейсхолдер-переменная для Thumbnail
    /// </summary>
    [SPFieldValueType("Thumbnail")]
    public class ImageFieldPlaceHolder : FieldPlaceHolderContext
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="key">ключ</param>
        /// <param name="fieldInfo">информация о поле</param>
        public ImageFieldPlaceHolder(string key, FieldInfo fieldInfo) : base(key, fieldInfo)
        {
        }

        /// <summary>
        /// Расчет переменной
        /// </summary>
        /// <param name="dataSource"></param>
        protected internal override void Evaluate(ExpressionDataSource dataSource)
        {
            // Base evaluation must run first, because it converts the raw value into FieldValue
            // and sets the dataSource property that the URL getter reads.
            base.Evaluate(dataSource);
            // Runs again after the base pass, so FieldValue carries the item id even when the URL
            // property was not the one resolved.
            EnsureItemIdInUrl(dataSource.ItemId);
        }

        /// <summary>
        /// Асболютный путь к файлу
        /// </summary>
        [PlaceHolderContextDefinition("URL", Key = "URL")]
        public object URL
        {
            get
            {
                // Reads ItemId from the dataSource property, which is set only once Evaluate has
                // run with a non-null source.
                EnsureItemIdInUrl(dataSource.ItemId);
                return (FieldValue as ImageFieldValue)?.Url;
            }
        }

        /// <summary>
        /// Имя файла
        /// </summary>
        [PlaceHolderContextDefinition("FileName", Key = "FileName")]
        public object LookupValue
        {
            get
            {
                // The property name does not match its attribute key; resolution goes by the
                // "FileName" key, not by the name LookupValue.
                var fldValue = FieldValue as ImageFieldValue;
                return fldValue?.FileName;
            }
        }

        /// <summary>
        /// Проверка на пустое значение
        /// </summary>
        public override object IsEmpty
        {
            get
            {
                var imageValue = FieldValue as ImageFieldValue;
                // An image value with only whitespace in its Url counts as empty, whatever its
                // FileName holds.
                return imageValue == null || string.IsNullOrWhiteSpace(imageValue.Url);
            }
        }

        void EnsureItemIdInUrl(Int32 itemId)
        {
            // Any non-null FieldValue is expected to be an ImageFieldValue, because the direct
            // cast below throws for any other type.
            if (FieldValue != null)
            {
                ((ImageFieldValue)FieldValue).EnsureItemIdInUrl(itemId);
            }
        }
    }
    #endregion

    #region LocationFieldPlaceHolder

    /// <summary>
    /// Плейсхолдер-переменная для Location
    /// </summary>
    [SPFieldValueType("Location")]
    public class LocationFieldPlaceHolder : FieldPlaceHolderContext
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="key">ключ</param>
        /// <param name="fieldInfo">информация о поле</param>
        public LocationFieldPlaceHolder(string key, FieldInfo fieldInfo) : base(key, fieldInfo)
        {
        }

        /// <summary>
        /// Адрес
        /// </summary>
        [PlaceHolderContextDefinition("Address", Key = "Address")]
        public object Address
        {
            get
            {
                var fldValue = FieldValue as FieldLocationValue;
                // Returns null when there is no location value or no address, so a value that has
                // only a display name or coordinates yields no address.
                if (fldValue?.Address == null)
                {
                    return null;
                }
                // Builds "Street,City,State,CountryOrRegion" from the non-empty parts, with no
                // space after the commas; PostalCode is left out.
                var builder = new StringBuilder();
                AppendAddressPart(builder, fldValue.Address.Street, ",");
                AppendAddressPart(builder, fldValue.Address.City, ",");
                AppendAddressPart(builder, fldValue.Address.State, ",");
                // The last part takes no separator, so a present country leaves no trailing comma.
                AppendAddressPart(builder, fldValue.Address.CountryOrRegion, string.Empty);
                // Clears the comma left by a missing country, for example Street "A" and City "B"
                // give "A,B," and then "A,B"; it also strips trailing spaces from a
                // whitespace-only part.
                return builder.ToString().TrimEnd(',', ' ');
            }
        }

        /// <summary>
        /// Показываемое имя
        /// </summary>
        [PlaceHolderContextDefinition("DisplayName", Key = "DisplayName")]
        public object DisplayName
        {
            get
            {
                var fldValue = FieldValue as FieldLocationValue;
                return fldValue?.DisplayName;
            }
        }

        /// <summary>
        /// Тип сущности
        /// </summary>
        [PlaceHolderContextDefinition("EntityType", Key = "EntityType")]
        public object EntityType
        {
            get
            {
                var fldValue = FieldValue as FieldLocationValue;
                return fldValue?.EntityType;
            }
        }


        /// <summary>
        /// Координаты по горизонтали
        /// </summary>
        [PlaceHolderContextDefinition("CoordinateLatitude", Key = "CoordinateLatitude")]
        public object CoordinateLatitude
        {
            get
            {
                var fldValue = FieldValue as FieldLocationValue;
                // Both steps are null-conditional, so a location without coordinates returns null
                // instead of throwing.
                return fldValue?.Coordinates?.Latitude;
            }
        }

        /// <summary>
        /// Координаты по вертикали
        /// </summary>
        [PlaceHolderContextDefinition("CoordinateLongitude", Key = "CoordinateLongitude")]
        public object CoordinateLongitude
        {
            get
            {
                var fldValue = FieldValue as FieldLocationValue;
                return fldValue?.Coordinates?.Longitude;
            }
        }


        /// <summary>
        /// Улица
        /// </summary>
        [PlaceHolderContextDefinition("Street", Key = "Street")]
        public object Street
        {
            get
            {
                var fldValue = FieldValue as FieldLocationValue;
                // Unlike Address, these single-part getters return the raw part, including empty
                // or whitespace text.
                return fldValue?.Address?.Street;
            }
        }

        /// <summary>
        /// Город
        /// </summary>
        [PlaceHolderContextDefinition("City", Key = "City")]
        public object City
        {
            get
            {
                var fldValue = FieldValue as FieldLocationValue;
                return fldValue?.Address?.City;
            }
        }

        /// <summary>
        /// Штат / Область
        /// </summary>
        [PlaceHolderContextDefinition("State", Key = "State")]
        public object State
        {
            get
            {
                var fldValue = FieldValue as FieldLocationValue;
                return fldValue?.Address?.State;
            }
        }

        /// <summary>
        /// Страна / Регион
        /// </summary>
        [PlaceHolderContextDefinition("CountryOrRegion", Key = "CountryOrRegion")]
        public object CountryOrRegion
        {
            get
            {
                var fldValue = FieldValue as FieldLocationValue;
                return fldValue?.Address?.CountryOrRegion;
            }
        }

        /// <summary>
        /// Почтовый код
        /// </summary>
        [PlaceHolderContextDefinition("PostalCode", Key = "PostalCode")]
        public object PostalCode
        {
            get
            {
                var fldValue = FieldValue as FieldLocationValue;
                return fldValue?.Address?.PostalCode;
            }
        }

        /// <summary>
        /// Проверка на пустое значение
        /// </summary>
        public override object IsEmpty
        {
            get
            {
                var locValue = FieldValue as FieldLocationValue;
                // A FieldValue that is null or of another type is always empty.
                if (locValue == null)
                {
                    return true;
                }
                // A location counts as empty only when DisplayName is blank and there is no
                // address or its Street and City are both blank; State, country, postal code and
                // coordinates are ignored, so a value with only a country is empty.
                return string.IsNullOrWhiteSpace(locValue.DisplayName)
                    && (locValue.Address == null
                        || (string.IsNullOrWhiteSpace(locValue.Address.Street) && string.IsNullOrWhiteSpace(locValue.Address.City)));
            }
        }

        /// <summary>
        /// Добавляет непустую часть адреса с разделителем
        /// </summary>
        /// <param name="builder">Построитель строки</param>
        /// <param name="part">Часть адреса</param>
        /// <param name="separator">Разделитель</param>
        private void AppendAddressPart(StringBuilder builder, string part, string separator)
        {
            // Checks with IsNullOrEmpty, not IsNullOrWhiteSpace, so a whitespace part is still
            // appended with its separator.
            if (!string.IsNullOrEmpty(part))
            {
                builder.Append(part);
                builder.Append(separator);
            }
        }
    }

    #endregion
}
