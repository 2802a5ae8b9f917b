using System.Xml;

namespace ZenriVel.DotNetShared.NameIdCollection;

/// <summary>
/// An object with an id and a name that is read from and written to XML: each public property is
/// an attribute of the object's element, and the rest are child elements.
/// </summary>
public abstract class SharedObjectBase
{
    protected SharedObjectBase(string? newid)
    {
        Id = string.IsNullOrEmpty(newid) ? Guid.NewGuid().ToString() : newid;
    }

    public string Id { get; private set; }

    public string Name { get; set; } = string.Empty;

    /// <summary>The warning of the last ReadXmlAttributes, if any.</summary>
    internal string? ReadWarning { get; private set; }

    public virtual void Init()
    {
    }

    /// <summary>The name, as messages that list objects show them.</summary>
    public override string ToString() => Name;

    /// <summary>
    /// Sets each property from the attribute of its name, then reads the child elements.
    /// </summary>
    public virtual void ReadXmlAttributes(XmlReader reader, PropertyInfo[] properties)
    {
        foreach (var propInfo in properties)
        {
            var value = reader.GetAttribute(propInfo.Name);
            if (!string.IsNullOrEmpty(value))
                SetPropertyValue(propInfo, value);
        }

        ReadWarning = ReadXmlCollections(reader);
    }

    public virtual string? ReadXmlCollections(XmlReader reader) => null;

    public virtual void WriteXmlCollections(XmlWriter writer, LORResult result)
    {
    }

    public void WriteXml(XmlWriter writer, string tag, PropertyInfo[] props, LORResult result)
    {
        writer.WriteStartElement(tag);
        writer.WriteAttributeString("id", Id);
        foreach (var propInfo in props)
        {
            var value = XmlUtils.ToInvariantString(propInfo.GetValue(this));
            if (value != null)
                writer.WriteAttributeString(propInfo.Name, value);
        }

        WriteXmlCollections(writer, result);
        writer.WriteEndElement();
    }

    protected void SetPropertyValue(PropertyInfo propInfo, string value)
    {
        propInfo.SetValue(this, XmlUtils.FromInvariantString(propInfo.PropertyType, value));
    }

    /// <summary>
    /// A copy made by writing this object to XML and reading it back, with a new id if asked.
    /// </summary>
    public object Clone(bool newId)
    {
        var properties = XmlUtils.GetPublicProperties(GetType());
        var text = new StringWriter();
        using (var writer = XmlWriter.Create(text))
        {
            WriteXml(writer, GetType().Name, properties, new LORResult());
        }

        using var reader = XmlReader.Create(new StringReader(text.ToString()));
        reader.MoveToContent();
        var copy = (SharedObjectBase)Activator.CreateInstance(GetType(), newId ? null : Id)!;
        copy.ReadXmlAttributes(reader, properties);
        copy.Init();
        return copy;
    }
}
