using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.SharePoint.Client;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using zenririx.CSOM.Normalizers;
using zenririx.SPApps.Common.ServerExpressions.FieldsInfo;
using FieldInfo = zenririx.SPApps.Common.ServerExpressions.FieldsInfo.FieldInfo;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders
{
    /// <summary>
    /// Представляет особый объект — обертку для системного поля.
    /// </summary>
    public class FieldPlaceHolderContext : PlaceHolderContext
    {
        /// <summary>
        /// Информация о поле
        /// </summary>
        private FieldInfo _fieldInfo;
        /// <summary>
        /// Значение поля
        /// </summary>
        private object _fieldValue;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="key">Ключ контекста (плейсхолдера)</param>
        /// <param name="fieldInfo">Информация о поле</param>
        public FieldPlaceHolderContext(string key, FieldInfo fieldInfo)
            : base(key)
        {
            FieldInfo = fieldInfo;
        }

        /// <summary>
        /// Описатель поля
        /// </summary>
        public FieldInfo FieldInfo
        {
            get
            {
                return _fieldInfo;
            }
            set
            {
                _fieldInfo = value;
            }
        }

        /// <summary>
        /// Значение поля
        /// </summary>
        public object FieldValue
        {
            get
            {
                return _fieldValue;
            }
            set
            {
                _fieldValue = value;
            }
        }

        /// <summary>
        /// Источник данных расчёта
        /// </summary>
        protected ExpressionDataSource dataSource { get; set; }

        /// <summary>
        /// Клиентский контекст
        /// </summary>
        protected ClientContext ClientContext { get; private set; }

        /// <summary>
        /// Провайдер контекстов плейсхолдер-переменных
        /// </summary>
        protected PlaceHoldersContextsProvider PlaceHoldersProvider { get; private set; }

        /// <summary>
        /// Выполняет подготовку данных для дальнейшего использования контекстом.
        /// </summary>
        /// <param name="context">Клиентский контекст</param>
        /// <param name="dataSource">Источник данных</param>
        /// <param name="placeHoldersProvider">Провайдер контекстов плейсхолдер-переменных</param>
        /// <returns></returns>
        public override bool PrepareData(ClientContext context,
            ExpressionDataSource dataSource,
            PlaceHoldersContextsProvider placeHoldersProvider)
        {
            ClientContext = context;
            PlaceHoldersProvider = placeHoldersProvider;
            return base.PrepareData(context, dataSource, placeHoldersProvider);
        }

        /// <summary>
        /// Рассчитывает значения контекста для расчёта выражения
        /// </summary>
        /// <param name="dataSource">Источник данных для расчёта</param>
        protected internal override void Evaluate(ExpressionDataSource dataSource)
        {
            // Placeholder keys may carry a property suffix such as "_Url"; normalizing strips it
            // so the same field entry is looked up for the base placeholder and for each of its
            // sub-properties.
            var fieldKey = FieldsPlaceHoldersFactory.NormalizePlaceHolder(Key);
            if (dataSource != null)
            {
                var convertersFactory = new RawValueConvertersFactory(ConverterTypes.Expressions);
                // When the field has a value, the raw string is stored under the "_this" key
                // first, so IsChanged can later compare it with the "_previous" entry.
                if (dataSource.FieldValues.ContainsKey(fieldKey))
                {
                    var fieldValue = dataSource.FieldValues[fieldKey];
                    SetFieldValue(fieldValue, dataSource);
                    // The indexer throws if the field has a value but no entry in
                    // AdditionalFieldInfo, so both dictionaries must be filled for the same key.
                    var tmpStr = dataSource.AdditionalFieldInfo[fieldKey];
                    // FieldValue and Value both get the converted value; the converter picks its
                    // conversion from FieldInfo.FieldType, so FieldInfo must be set before
                    // Evaluate runs.
                    FieldValue = Value =
                        convertersFactory.GetFieldConverter(FieldInfo.FieldType,
                            fieldKey,
                            fieldValue,
                            tmpStr).Convert();
                }
                else if (!dataSource.AdditionalFieldInfo.TryGetValue(fieldKey, out _))
                {
                    throw new Exception("Field \"" + fieldKey + "\" not found in field values or additional field info (\"" + fieldKey +
                                        "\"). Probably item.Key is null.");
                }
                if (dataSource.OriginalFieldValues.ContainsKey(fieldKey))
                {
                    var originalFieldValue = dataSource.OriginalFieldValues[fieldKey];
                    SetOriginalFieldValue(originalFieldValue, dataSource);
                }

                // The data source is kept only when it is non-null, so a null call leaves the one
                // from an earlier Evaluate in place for the property getters.
                this.dataSource = dataSource;
            }
            // This runs even without a data source; for a suffixed key such as "Title_IsEmpty"
            // Value becomes the matching property's result instead of the raw field value.
            Value = GetFieldValue();
        }

        /// <summary>
        /// Получает определение плейсхолдер-переменной из атрибута. Переопределение метода с учетом того, что базовыми плейсхолдерами являются расчетные поля.
        /// </summary>
        /// <param name="attribute">Атрибут определения плейсхолдер-переменной</param>
        /// <param name="prefix">Префикс контекста</param>
        /// <returns>Определение плейсхолдер-переменной</returns>
        protected override PlaceholderDefinition GetDefinitionFromAttribute(
            PlaceHolderContextDefinitionAttribute attribute, string prefix = "")
        {
            var definition = new ExecutablePlaceHolderDefinition(attribute.DisplayName);
            // For key "Loc", prefix "P" and attribute key "City" the literal is
            // LOOKUP(TABLES["P_Loc_City"]);.
            definition.Literal =
                @"LOOKUP(TABLES[""" +
                (!string.IsNullOrEmpty(prefix) ? prefix + "_" : string.Empty)
                + Key + "_" + attribute.Key +
                @"""]);";
            return definition;
        }

        /// <summary>
        /// Получает значение поля.
        /// </summary>
        /// <returns>Значение поля. Переопределяется в случае, если значение поля представлено свойством контекста.</returns>
        private object GetFieldValue()
        {
            var prop = GetFieldProperty();
            if (prop != null)
            {
                return prop.GetValue(this);
            }
            return FieldValue;
        }

        /// <summary>
        /// Возвращает PropertyInfo свойства с определением <see cref="PlaceHolderContextDefinitionAttribute"/>,
        /// которое имеет изначение Key и созвучное имеющемуся ключу контекста плейсхолдера.
        /// </summary>
        /// <returns>PropertyInfo свойства с определением <see cref="PlaceHolderContextDefinitionAttribute"/>, если одно найдено; иначе null.</returns>
        public PropertyInfo GetFieldProperty()
        {
            // Properties marked only for JavaScriptWithVersions, such as IsChanged, are matched
            // only when the data source reports that versions are used.
            var acceleratorType = GetCurrentExpressionAcceleratorType();

            var props = GetType().GetProperties();
            var normalizedKey = FieldsPlaceHoldersFactory.NormalizePlaceHolder(Key);
            foreach (var propertyInfo in props)
            {
                foreach (var attribute in propertyInfo.GetCustomAttributes<PlaceHolderContextDefinitionAttribute>())
                // The property matches only when the key (without the field markers "[[ ]]") equals
                // the normalized key plus "_" plus the attribute key, e.g. "Title" + "_" +
                // "IsChanged" == "Title_IsChanged"; a key without a suffix never matches.
                if (attribute != null && (attribute.AcceleratorsToUseIn & acceleratorType) == acceleratorType && normalizedKey + "_" + attribute.Key == Key.TrimStart('[').TrimEnd(']'))
                {
                    return propertyInfo;
                }
            }

            return null;
        }

        /// <summary>
        /// Возваращает тип акселератора выражения (по сути может вернуть только <see cref="ExpressionAcceleratorType.JavaScript"/> или <see cref="ExpressionAcceleratorType.JavaScriptWithVersions"/>).
        /// </summary>
        /// <returns>Текущий тип акселератора</returns>
        private ExpressionAcceleratorType GetCurrentExpressionAcceleratorType()
        {
            // Without a data source the plain JavaScript accelerator is assumed, so version-only
            // properties are not resolved.
            ExpressionAcceleratorType retVal = ExpressionAcceleratorType.JavaScript;
            if (dataSource != null)
            {
                retVal = dataSource.VersionsUsed
                        ? ExpressionAcceleratorType.JavaScriptWithVersions
                        : retVal;
            }
            return retVal;
        }

        /// <summary>
        /// Устанавливает текущее значение поля в источнике данных, привязанном к ключу "THIS" в итоговой таблице "TABLES"
        /// </summary>
        /// <param name="value">Значение</param>
        /// <param name="dataSource">Источник данных</param>
        protected void SetFieldValue(string value, ExpressionDataSource dataSource)
        {
            var key = GetFieldValueKey();
            dataSource.ItemRelatedData[key] = value;
        }

        /// <summary>
        /// Устанавливает исходное значение поля в источнике данных, привязанном к ключу "PREVIOUS" в итоговой таблице "TABLES"
        /// </summary>
        /// <param name="value">Значение</param>
        /// <param name="dataSource">Источник данных</param>
        protected void SetOriginalFieldValue(string value, ExpressionDataSource dataSource)
        {
            var key = GetOriginalFieldValueKey();
            dataSource.ItemRelatedData[key] = value;
        }

        /// <summary>
        /// Получает текущее значение поля из источника данных.
        /// </summary>
        /// <returns>Текущее значение поля</returns>
        private object GetCurrentFieldValue()
        {
            var key = GetFieldValueKey();
            // Missing and null entries both read as an empty string, so a field absent from both
            // current and original data counts as unchanged.
            dataSource.ItemRelatedData.TryGetValue(key, out var retVal);
            if (retVal == null)
            {
                return string.Empty;
            }
            // Values are compared as lower-case strings, so a change only in letter case is not
            // reported by IsChanged.
            return retVal.ToString().ToLower();
        }

        /// <summary>
        /// Получает исходное значение поля из источника данных.
        /// </summary>
        /// <returns>Исходное значение поля</returns>
        private object GetOriginalFieldValue()
        {
            var key = GetOriginalFieldValueKey();
            dataSource.ItemRelatedData.TryGetValue(key, out var retVal);
            if (retVal == null)
            {
                return string.Empty;
            }
            return retVal.ToString().ToLower();
        }

        /// <summary>
        /// Возвращает ключ для текущего значения поля в источнике данных.
        /// </summary>
        /// <returns>Ключ для текущего значения поля в источнике данных</returns>
        private string GetFieldValueKey()
        {
            // For key "Title" this gives "title_this"; the lower-casing keeps the key stable
            // whatever the case of the placeholder key.
            return (Key + "_this").ToLower();
        }

        /// <summary>
        /// Возвращает ключ для исходного значения поля в источнике данных.
        /// </summary>
        /// <returns>Ключ для исходного значения поля в источнике данных</returns>
        private string GetOriginalFieldValueKey()
        {
            return (Key + "_previous").ToLower();
        }

        /// <summary>
        /// Проверяет был ли изменён контекст
        /// </summary>
        [PlaceHolderContextDefinition("IsChanged", Key = "IsChanged", AcceleratorsToUseIn = ExpressionAcceleratorType.JavaScriptWithVersions, SortOrder = 100)]
        public object IsChanged
        {
            get
            {
                // Both getters use the stored data source, so IsChanged throws if Evaluate has
                // never received a non-null data source.
                var curItemValue = GetCurrentFieldValue();
                var originalItemValue = GetOriginalFieldValue();

                return !curItemValue.Equals(originalItemValue);
            }
        }

        /// <summary>
        /// Проверяет, пуст ли контекст.
        /// </summary>
        [PlaceHolderContextDefinition("IsEmpty", Key = "IsEmpty", AcceleratorsToUseIn = ExpressionAcceleratorType.JavaScript | ExpressionAcceleratorType.JavaScriptWithVersions, SortOrder = 110)]
        public virtual object IsEmpty
        {
            get
            {
                // FieldValue is only set when the data source held a value for the field;
                // otherwise it keeps its earlier value, which may be null and therefore empty.
                var value = FieldValue;
                if (value == null)
                {
                    return true;
                }
                if (value is string)
                {
                    return string.IsNullOrWhiteSpace(value as string);
                }
                // Collections are tested by Count; other sequences are tested by trying to read
                // their first element, which avoids enumerating all of them.
                if (value is ICollection)
                {
                    return (value as ICollection).Count == 0;
                }
                if (value is IEnumerable)
                {
                    foreach (var _ in value as IEnumerable)
                    {
                        return false;
                    }
                    return true;
                }
                // Any other non-null value, including false or zero, counts as not empty.
                return false;
            }
        }
    }
}
