/*
 * Makes a Dictionary readable and writable by XmlSerializer through IXmlSerializable. WriteXml
 * emits one item element per entry, each holding a key and a value element with XmlSerializer's
 * output for TKey or TValue, and ReadXml walks the same shape back, adding entries. ToXmlString
 * serializes the whole object under a dictionary root, and ReadXml(string) parses such text,
 * moving to that root before handing over.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;
[XmlRoot("dictionary")]
public class SerializableDictionary<TKey, TValue>
: Dictionary<TKey, TValue>, IXmlSerializable
{

  #region "Constructors"

  public SerializableDictionary() { }
  public SerializableDictionary(Dictionary<TKey, TValue> dictionary)
  : this()
  {
    // Copies each pair from the given dictionary; the source itself is not kept.
    foreach (TKey key in dictionary.Keys)
    {
      this.Add(key, dictionary[key]);
    }
  }
  #endregion
  #region "IXmlSerializable Members"

  public XmlSchema GetSchema()
  {
    // No schema is supplied; IXmlSerializable allows null here.
    return null;
  }
  public string ToXmlString()
  {
    StringBuilder sbOut = new StringBuilder();
    StringWriter swOut = new StringWriter(sbOut);
    XmlSerializer xsTest = new XmlSerializer(this.GetType());
    xsTest.Serialize(swOut, this);
    return sbOut.ToString();
  }

  public void ReadXml(string xmlString)
  {
    StringReader srIn = new StringReader(xmlString);
    XmlReader rdrIn = XmlReader.Create(srIn);
    // Positioned on the <dictionary> element, as XmlSerializer positions the reader.
    rdrIn.MoveToContent();
    ReadXml(rdrIn);
  }

  public void ReadXml(XmlReader reader)
  {
    XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
    XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

    // An empty element has no items and no end tag, so reading stops once it is consumed.
    bool wasEmpty = reader.IsEmptyElement;
    reader.Read();

    if (wasEmpty)
      return;

    // The element just read wraps the items that WriteXml wrote.
    reader.MoveToContent();

    while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
    {
      reader.ReadStartElement("item");

      reader.ReadStartElement("key");
      TKey key = (TKey)keySerializer.Deserialize(reader);
      reader.ReadEndElement();

      reader.ReadStartElement("value");
      TValue value = (TValue)valueSerializer.Deserialize(reader);
      reader.ReadEndElement();

      // Add throws on a duplicate key; existing entries are not cleared, so reading into a filled
      // dictionary merges.
      this.Add(key, value);

      reader.ReadEndElement();
      reader.MoveToContent();
    }
    // Consumes the wrapper's end tag so the caller's reader continues after it.
    reader.ReadEndElement();
  }
  public void WriteXml(XmlWriter writer)
  {
    XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
    XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

    // WriteXml writes only items; the enclosing element comes from the caller or XmlSerializer.
    foreach (TKey key in this.Keys)
    {
      writer.WriteStartElement("item");

      writer.WriteStartElement("key");
      keySerializer.Serialize(writer, key);
      writer.WriteEndElement();

      writer.WriteStartElement("value");
      TValue value = this[key];
      valueSerializer.Serialize(writer, value);
      writer.WriteEndElement();

      writer.WriteEndElement();
    }
  }
  #endregion
}
