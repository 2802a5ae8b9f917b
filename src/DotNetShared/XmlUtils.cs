/*
 * Converts between XML attribute text and typed property values in invariant culture.
 * GetPublicProperties picks the properties that are stored. ToInvariantString formats a value, and
 * FromInvariantString, which GetAttribute uses, parses it back. Both test for SKColor before
 * falling back to the TypeDescriptor converters.
 */
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace ZenriVel.DotNetShared;

public static class XmlUtils
{
    /// <summary>
    /// The properties written as XML attributes: public, readable and writable, not XmlIgnore.
    /// </summary>
    public static PropertyInfo[] GetPublicProperties(Type type) =>
        type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.GetGetMethod() != null && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0
                        && !p.IsDefined(typeof(XmlIgnoreAttribute), true))
            .ToArray();

    /// <summary>
    /// Sets value from the attribute when it holds a boolean; returns whether it did.
    /// </summary>
    public static bool ReadBool(XmlReader reader, string attr, ref bool value)
    {
        // A missing attribute gives null, which TryParse rejects, so value stays unchanged; text
        // such as "1" is rejected too.
        if (bool.TryParse(reader.GetAttribute(attr), out var result))
        {
            value = result;
            return true;
        }

        return false;
    }

    public static T GetAttribute<T>(XElement element, string attr, T defaultValue)
    {
        var attribute = element.Attribute(attr);
        // A missing attribute returns defaultValue, but present yet malformed text is not caught
        // here.
        return attribute == null ? defaultValue : (T)FromInvariantString(typeof(T), attribute.Value);
    }

    internal static object FromInvariantString(Type type, string value) =>
        type == typeof(SKColor)
            ? SKColor.Parse(value)
            : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value)!;

    internal static string? ToInvariantString(object? value) => value switch
    {
        null => null,
        SKColor color => color.ToString(),
        _ => TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value)
    };
}
