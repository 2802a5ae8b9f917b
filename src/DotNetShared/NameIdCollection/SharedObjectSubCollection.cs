using System.Collections;
using System.Xml;

namespace ZenriVel.DotNetShared.NameIdCollection;

/// <summary>
/// A list of shared objects that is read from and written to XML, one element per object.
/// </summary>
public class SharedObjectSubCollection<T> : IEnumerable<T> where T : SharedObjectBase
{
    protected static readonly PropertyInfo[] ItemProperties = XmlUtils.GetPublicProperties(typeof(T));

    private readonly List<T> items = new();

    public int Count => items.Count;

    public string XmlTag => typeof(T).Name;

    /// <summary>
    /// Initializes each object, reporting the percentage done.
    /// </summary>
    public virtual void InitCollection(IProgress<int>? progress)
    {
        var all = items.ToArray();
        for (var i = 0; i < all.Length; i++)
        {
            all[i].Init();
            progress?.Report((i + 1) * 100 / all.Length);
        }
    }

    public void Add(T item) => items.Add(item);

    public virtual void Add(IEnumerable<T> newItems) => items.AddRange(newItems.ToArray());

    public virtual void Remove(IEnumerable<T> oldItems)
    {
        foreach (var item in oldItems.ToArray())
            items.Remove(item);
    }

    public void Clear() => items.Clear();

    public bool Contains(T item) => items.Contains(item);

    public T? FindById(string? id) => id == null ? null : items.Find(item => item.Id == id);

    /// <summary>
    /// The name itself when no object has it, else the name with the first free number after it.
    /// </summary>
    public string CreateUniqueName(string name)
    {
        var result = name;
        for (var n = 2; items.Any(item => item.Name == result); n++)
            result = name + " " + n;
        return result;
    }

    /// <summary>
    /// Reads one object from the element the reader is on and adds it.
    /// </summary>
    public void ReadXmlObject(XmlReader reader)
    {
        reader.MoveToContent();
        var item = (T)Activator.CreateInstance(typeof(T), reader.GetAttribute("id"))!;
        item.ReadXmlAttributes(reader, ItemProperties);
        items.Add(item);
    }

    public void WriteXml(XmlWriter writer, PropertyInfo[] props, LORResult result)
    {
        foreach (var item in items)
            item.WriteXml(writer, XmlTag, props, result);
    }

    public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
