/*
 * Serializes and deserializes the CAML model to and from XML using XmlSerializer, with overrides
 * built per assembly. A property that carries an AssemblyTypesAttributeBase-derived attribute gets
 * XmlAttributes built from every subclass of the attribute's target type found in that type's
 * assembly. XmlElementsFromAssemblyAttribute uses this to map each subclass to its own element.
 * CamlSerializer builds these overrides once per assembly and one serializer once per type, and
 * keeps both in concurrent caches.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// Collects, at construction, every class in the target type's assembly that derives from it;
/// subclasses supply how these types are turned into XML overrides.
/// </summary>
internal abstract class AssemblyTypesAttributeBase : TargetTypeAttribute
{
    protected readonly Type[] assemblyTypes;

    public abstract void ApplyXmlOverrides(XmlAttributes attributes);

    protected AssemblyTypesAttributeBase(Type classtype) : base(classtype)
    {
        Assembly sourceAssembly = Assembly.GetAssembly(classtype);
        // IsSubclassOf excludes the base type itself and only looks at classes, so only concrete
        // and abstract derived classes end up in the array.
        this.assemblyTypes = sourceAssembly.GetTypes().Where(type => type.IsClass && (type.IsSubclassOf(classtype) && (type != classtype))).ToArray<Type>();
    }
}

[AttributeUsage(AttributeTargets.All, AllowMultiple=true)]
internal class TargetTypeAttribute : Attribute
{
    private Type targetType;

    public TargetTypeAttribute(Type classtype)
    {
        this.TargetType = classtype;
    }

    public Type TargetType
    {
        get => 
            this.targetType;
        set => 
            this.targetType = value;
    }
}

internal sealed class CamlSerializer
{
    /// <summary>
    /// Built overrides and serializers are cached because XmlSerializer does not reuse serializers
    /// that were built with overrides, so without the cache each call would generate a new one.
    /// </summary>
    private static readonly ConcurrentDictionary<Assembly, XmlAttributeOverrides> overridesCache;
    private static readonly ConcurrentDictionary<Type, XmlSerializer> serializerCache;

    static CamlSerializer()
    {
        overridesCache = new ConcurrentDictionary<Assembly, XmlAttributeOverrides>();
        serializerCache = new ConcurrentDictionary<Type, XmlSerializer>();
    }

    public static string Serialize<T>(T obj) where T: class
    {
        if (obj == null)
        {
            return null;
        }
        using (MemoryStream stream = new MemoryStream())
        {
            XmlSerializer serializer = GetSerializer(typeof(T));
            Serialize(stream, serializer, obj);
            stream.Seek(0L, SeekOrigin.Begin);
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }

    public static string Serialize(Type type, object obj)
    {
        if (obj == null || (type == null))
        {
            return null;
        }
        using (MemoryStream stream = new MemoryStream())
        {
            XmlSerializer serializer = GetSerializer(type);
            Serialize(stream, serializer, obj);
            stream.Seek(0L, SeekOrigin.Begin);
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }

    private static void Serialize(MemoryStream memoryStream, XmlSerializer serializer, object o)
    {
        // Indentation is on and the XML declaration is left out, so the result is a bare indented
        // fragment.
        XmlWriterSettings settings = new XmlWriterSettings
        {
            Indent = true,
            OmitXmlDeclaration = true
        };
        // A namespace list holding only the empty name stops the serializer from adding the
        // default xsi and xsd namespace declarations to the root.
        XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces(new XmlQualifiedName[] { XmlQualifiedName.Empty });
        using (XmlWriter writer = XmlWriter.Create(memoryStream, settings))
        {
            serializer.Serialize(writer, o, namespaces);
        }
    }

    public static T Deserialize2<T>(string xml) where T: class
    {
        T local;
        if (string.IsNullOrEmpty(xml))
        {
            return default(T);
        }
        // Null or empty input returns null. The text is trimmed so that no whitespace comes before
        // the root element, and it is encoded as UTF-16, which the XML reader detects from the
        // leading '<'.
        MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(xml.Trim()));
        try
        {
            local = (T)GetSerializer(typeof(T)).Deserialize(stream);
        }
        finally
        {
            if (stream != null)
            {
                ((IDisposable) stream).Dispose();
            }
        }
        return local;
    }

    private static XmlSerializer GetSerializer(Type type)
    {
        if (!serializerCache.ContainsKey(type))
        {
            // Overrides are looked up by the assembly of the element type. For example, for
            // List<FieldRef> or FieldRef[] this is FieldRef's assembly, not the assembly that
            // defines the collection.
            Type sourceType = type.IsArray ? type.GetElementType() : (type.IsGenericType ? type.GetGenericArguments()[0] : type);
            Assembly assemblyType = Assembly.GetAssembly(sourceType);
            XmlSerializer serializer = new XmlSerializer(type, GetAttrOverridesForAssembly(assemblyType));
            // Two threads can both miss the cache and build a serializer; AddOrUpdate keeps the
            // last one, and either one works.
            serializerCache.AddOrUpdate(type, serializer, (a, b) => serializer);
        }
        return serializerCache[type];
    }

    private static XmlAttributeOverrides GetAttrOverridesForAssembly(Assembly assembly)
    {
        // Scans every public property of every type in the assembly once; the result is reused for
        // all types from that assembly.
        if (!overridesCache.ContainsKey(assembly))
        {
            Type[] types = assembly.GetTypes();
            XmlAttributeOverrides overrides = new XmlAttributeOverrides();
            foreach (Type type1 in types)
            {
                foreach (PropertyInfo info in type1.GetProperties())
                {
                    AssemblyTypesAttributeBase customAttribute = CustomAttributeExtensions.GetCustomAttribute<AssemblyTypesAttributeBase>(info);
                    if (customAttribute != null)
                    {
                        // The XmlAttributes object for the property starts from any override
                        // already registered for the declaring type, and the attribute then fills
                        // it in.
                        XmlAttributes current = overrides[type1] ?? new XmlAttributes();
                        customAttribute.ApplyXmlOverrides(current);
                        overrides.Add(type1, info.Name, current);
                    }
                }
            }
            overridesCache.AddOrUpdate(assembly, overrides, (a, b) => overrides);
        }
        return overridesCache[assembly];
    }
}

internal sealed class XmlElementsFromAssemblyAttribute : AssemblyTypesAttributeBase
{
    public XmlElementsFromAssemblyAttribute(Type classtype) : base(classtype)
    {
    }

    /// <summary>
    /// Adds one XmlElementAttribute for each derived type, so a property of the base type writes
    /// each instance under its own class name and reads it back as that class.
    /// </summary>
    public override void ApplyXmlOverrides(XmlAttributes attributes)
    {
        Type[] types = this.assemblyTypes;
        int index = 0;
        while (true)
        {
            if (index >= types.Length)
            {
                return;
            }
            Type type = types[index];
            attributes.XmlElements.Add(new XmlElementAttribute(type));
            index++;
        }
    }
}
