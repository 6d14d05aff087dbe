/*
 * Holds SKOS settings: history notes, labels, a definition, a top concept URI, and a map from
 * column names to SKOS field strings. It saves and loads itself as XML through XmlSerializer. The
 * Uri and Dictionary members are hidden from the serializer and exposed through string and
 * SerializableDictionary wrapper properties. The lookup methods scan the map for values equal to a
 * field name, or starting with that name plus "@language", and return the matching column names
 * with their language.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace MELNORA.Owl.Skos
{
    public class SkosDetails
    {
        public List<OwlElement> OntologyHistoryNotes;
        public OwlElement PreferredLabel;
        public OwlElement AlternateLabel;
        public OwlElement Definition;
        public List<OwlElement> SkosHistoryNotes;
        [XmlIgnore]
        public Uri TopConcept;
        [XmlIgnore]
        public Dictionary<string, string> ColumnToSkosFieldMap;


        [XmlElement("TopConcept")]
        public string _TopConcept
        {
            get 
            {
                return TopConcept == null ? null : TopConcept.ToString();
            }
            set 
            {
                // The serializer calls this only when a TopConcept element is present; the text
                // must be an absolute URI, or the Uri constructor throws.
                TopConcept = new Uri(value);
            }
        }

        [XmlElement("ColumnToSkosFieldMap")]
        public SerializableDictionary<string, string> _ColumnToSkosFieldMap
        {
            get { return new SerializableDictionary<string, string>(ColumnToSkosFieldMap); }
            set { ColumnToSkosFieldMap = value; }
        }

        public SkosDetails()
        {
            OntologyHistoryNotes = new List<OwlElement>();
            SkosHistoryNotes = new List<OwlElement>();
            ColumnToSkosFieldMap = new Dictionary<string, string>();
        }

        /// <summary>
        /// Returns the Excel column names mapped to the provided Skos field
        /// </summary>
        public List<OwlElement> GetColumnsForSkosField(string skosField)
        {
            List<OwlElement> elements = new List<OwlElement>();
            OwlElement oe;
            string[] split;


            foreach (string key in this.ColumnToSkosFieldMap.Keys)
            {
                // A fresh element is built for every key but kept only when the key's value
                // matches.
                oe = new OwlElement();

                // For the entry "Label@fr" → "skos:prefLabel@fr" and skosField "skos:prefLabel",
                // the value matches and splits into ["skos:prefLabel", "fr"]. The key's "@" sits
                // at index 5, so Text is "Label" and Language is "fr". The language is read from
                // the value, not from the key.
                if (ColumnToSkosFieldMap[key].StartsWith(skosField + "@"))
                {
                    split = ColumnToSkosFieldMap[key].Split('@');
                    // A key with no "@", or one starting with "@", is kept whole as the text.
                    if (key.IndexOf("@") > 0)
                    {
                        oe.Text = key.Substring(0, key.IndexOf("@"));
                        oe.Language = split[1];
                    }
                    else
                    {
                        oe.Text = key;
                        oe.Language = "";
                    }
                    elements.Add(oe);
                }
                else if (ColumnToSkosFieldMap[key] == skosField)
                {
                    oe.Language = "";
                    oe.Text = key;
                    elements.Add(oe);
                }

            }

            return elements;
        }

        public OwlElement GetFirstColumnForSkosField(string skosField)
        {
            // "First" follows the dictionary's key enumeration order, not any column order.
            List<OwlElement> columns = GetColumnsForSkosField(skosField);
            if (columns.Count > 0)
            {
                return columns[0];
            }
            else
            {
                return null;
            }
        }

        public string GetColumnForSkosId()
        {
            OwlElement oe = this.GetFirstColumnForSkosField("skos:ID");
            if (oe != null)
            {
                return oe.Text;
            }
            else
            {
                // Callers get an empty string rather than null when no column maps to "skos:ID".
                return "";
            }
        }

        public string ToXmlString()
        {
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            // The runtime type is used, so a subclass is written with its own members too.
            XmlSerializer xmlSerializer = new XmlSerializer(this.GetType());
            xmlSerializer.Serialize(sw, this);
            return sb.ToString();
        }

        public static SkosDetails Deserialize(string xmlString)
        {
            // The serializer writes a utf-16 declaration through StringWriter, but the text is
            // re-read as UTF-8 bytes, so the declaration, and nothing after it, is rewritten to match.
            xmlString = System.Text.RegularExpressions.Regex.Replace(xmlString, "^(<\\?xml[^>]*)utf-16", "$1utf-8");
            var stream = new MemoryStream(Encoding.UTF8.GetBytes(xmlString));
            var serializer = new XmlSerializer(typeof(SkosDetails));
            return (SkosDetails)serializer.Deserialize(stream);
        }
    }
}
