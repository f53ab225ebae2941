/*
 * Chooses a retriever for a field type by matching the type string against
 * ColumnDataRetrieverAttribute on every class in this assembly that implements
 * IColumnDataRetriever. The candidate classes are found by reflection once and kept in a static
 * list shared by all factory instances. The chosen class is built through its constructor that
 * takes a RetrieveDataInfo. A type with no match gets a ColumnDataRetrieverBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace zenririx.CSOM.ColumnDataRetrievers
{
    public class ColumnDataRetrieversFactory
    {
        public ColumnDataRetrieversFactory() { }

        /// <summary>
        /// Static, so the first scan serves every instance; it stays empty until GetTypes first
        /// runs.
        /// </summary>
        protected static List<Type> ConverterTypes = new List<Type>();

        protected static List<Type> GetTypes()
        {
            Type converterInterface = typeof(IColumnDataRetriever);

            // The lock keeps two concurrent first calls from both scanning and appending duplicate
            // types.
            lock (ConverterTypes)
            {
                if (!ConverterTypes.Any())
                {
                    IEnumerable<Type> types = Assembly.GetExecutingAssembly().GetTypes().
                        Where(x => x.GetInterfaces().Contains(converterInterface));

                    ConverterTypes.AddRange(types);
                }

                // Hands back the shared cached list itself, not a copy.
                return ConverterTypes;
            }
        }

        public IColumnDataRetriever GetAddtitionalColumnInfoRetrieverByFieldType(string fieldType, RetrieveDataInfo info)
        {
            IColumnDataRetriever result = null;
            foreach (Type type in GetTypes())
            {
                bool found = false;

                // The match is an exact, case-sensitive string comparison. If two classes claim
                // the same type, the one reflection lists first wins.
                foreach (object attr in type.GetCustomAttributes(typeof(ColumnDataRetrieverAttribute), false))
                {
                    ColumnDataRetrieverAttribute converterInfo = attr as ColumnDataRetrieverAttribute;
                    if (converterInfo != null && converterInfo.FieldType == fieldType)
                    {
                        // The class needs a public constructor taking a RetrieveDataInfo. For
                        // example, "Number" builds a NumberColumnDataRetriever.
                        result = (IColumnDataRetriever)Activator.CreateInstance(type, info);
                        found = true;
                        break;
                    }
                }

                if (found)
                {
                    break;
                }
            }

            if (result == null)
            {
                // Any unmatched type, such as "Text", falls back to the base retriever, which
                // yields empty info.
                result = (IColumnDataRetriever)Activator.CreateInstance(typeof(ColumnDataRetrieverBase), info);
            }

            return result;
        }
    }
}
