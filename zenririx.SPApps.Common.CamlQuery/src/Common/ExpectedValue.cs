/*
 * Models a CAML Value element for XML serialization and turns it into LINQ expression pieces over
 * LocalListItem. EqualFilter calls GetExpectedValue to pick the nested SpecificValue when one is
 * set. It then calls GetExpression to build a lambda that reads a field's string value from an
 * item, and GetValue for the constant to compare that value with. Normalize rewrites Yes/No lookup
 * values before any comparison is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml.Serialization;

namespace zenririx.SPApps.Common.CamlQuery.Common
{
    [XmlType("Value")]
    public class ExpectedValue
    {
        #region Public Instance Properties

        [XmlAttribute]
        public string Type { get; set; }

        [XmlAttribute]
        public string ProviderType { get; set; }

        [XmlText]
        public string Value { get; set; }

        [XmlAttribute]
        public string IncludeTimeValue { get; set; }

        #endregion

        #region Property Today

        [XmlElement]
        public Today Today { get; set; }

        #endregion

        #region Property SpecificValue

        /// <summary>
        /// When set, GetExpectedValue returns this nested value instead of the outer one, so the
        /// nested value's GetValue and GetExpression are the ones filters use.
        /// </summary>
        [XmlElementsFromAssembly(typeof(ExpectedValue))]
        public ExpectedValue SpecificValue { get; set; }

        #endregion

        #region Public virtual methods

        public virtual ExpectedValue GetExpectedValue()
        {
            if (SpecificValue != null)
            {
                return SpecificValue;
            }
            else
            {
                return this;
            }
        }

        public virtual string GetValue()
        {
            return Value;
        }

        /// <summary>
        /// Builds item =&gt; item.Values.FirstOrDefault(v =&gt; v.Field == field).Value as an
        /// expression tree; Field is matched with ordinal string equality, and the first matching
        /// entry wins.
        /// </summary>
        public virtual Expression<Func<LocalListItem, string>> GetExpression(string field)
        {
            var x = Expression.Parameter(typeof(LocalListItem));
            var v = Expression.Parameter(typeof(LocalListItemValue));
            // Finds the generic FirstOrDefault overload that takes a source and a predicate by
            // checking its signature; Single throws if no method or more than one matches, and the
            // result is then closed over LocalListItemValue.
            MethodInfo firstOrDefaultMethod =
            typeof(Enumerable).GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
            .Single(m => m.Name == "FirstOrDefault" &&
                         m.IsGenericMethodDefinition &&
                         m.IsStatic == true &&
                         m.GetGenericArguments().Length == 1 &&
                         m.GetParameters().Length == 2 &&
                         m.ReturnType == m.GetGenericArguments()[0] &&
                         m.GetParameters()
                         .Select(p => p.ParameterType)
                         .SequenceEqual(new Type[]
                         {
                                typeof(IEnumerable<>).MakeGenericType(m.GetGenericArguments()[0]),
                                typeof (Func<,>).MakeGenericType(m.GetGenericArguments()[0], typeof(bool))
                         }))
            .MakeGenericMethod(typeof(LocalListItemValue));

            var getFieldMethodCall = Expression.Call(
                    null,
                    firstOrDefaultMethod,
                    Expression.Property(x, typeof(LocalListItem).GetMethod("get_Values"))
                    , Expression.Lambda<Func<LocalListItemValue, bool>>(
                        Expression.Equal(
                            Expression.Property(v, typeof(LocalListItemValue).GetMethod("get_Field")),
                            Expression.Constant(field, typeof(string))),
                        v));

            return Expression.Lambda<Func<LocalListItem, string>>(
                    Expression.Property(getFieldMethodCall, typeof(LocalListItemValue).GetMethod("get_Value")),
                    x);
        }

        #endregion

        #region Public Instance Methods

        /// <summary>
        /// Only LOOKUP values of "yes" or "no" are rewritten, with case ignored; "yes" maps to "1"
        /// and "no" to "0", as SharePoint stores Yes/No values.
        /// </summary>
        public void Normalize()
        {
            // Type must be exactly "LOOKUP", compared case-sensitively, and any other text such as
            // "maybe" or "1" is left unchanged.
            if (!String.IsNullOrEmpty(Value) && Type == "LOOKUP")
            {
                switch (Value.ToLower())
                {
                    case "yes":
                    Value = "1";
                    break;
                    case "no":
                    Value = "0";
                    break;
                }
            }
        }

        #endregion
    }
}
