/*
 * Turns one face description into XML and back by hand through IXmlSerializable. WriteXml writes a
 * Face element with race, sex, skin type and custom attributes, then one Color element per
 * dictionary entry and one Part element per list item. ReadXml walks the child elements and tells
 * them apart by element name, so a written face reads back with its parts in the same order.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace FaceBlender
{
    /// <summary>
    /// The description of one face: race, sex, skin type, the colour chosen in each colour set and the variation
    /// of each part (drawn in list order), or the file name of a custom portrait. Saved with its character.
    /// </summary>
    public class FaceParts : IXmlSerializable
    {
        public string Race;
        public string Sex;
        public string SkinType;
        /// <summary>
        /// Empty by default, and also after reading a Face element with no Custom attribute; Race,
        /// Sex and SkinType become null in that case instead.
        /// </summary>
        public string Custom = string.Empty;
        public Dictionary<string, string> Colors = new Dictionary<string, string>();
        public List<FacePart> Parts = new List<FacePart>();

        public XmlSchema GetSchema() { return null; }

        public void ReadXml(XmlReader reader)
        {
            reader.ReadStartElement();
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                string name = reader.GetAttribute("Name");
                if (reader.Name == "Face")
                {
                    Race = reader.GetAttribute("Race");
                    Sex = reader.GetAttribute("Sex");
                    SkinType = reader.GetAttribute("SkinType");
                    Custom = reader.GetAttribute("Custom") ?? string.Empty;
                }
                else if (reader.Name == "Color")
                {
                    // A colour set named twice keeps its last value.
                    Colors[name] = reader.GetAttribute("Value");
                }
                else if (reader.Name == "Part")
                {
                    // Parts are appended in document order and the list is not cleared first, so
                    // reading into a filled object adds to its parts.
                    Parts.Add(new FacePart { Name = name, Variation = reader.GetAttribute("Variation") });
                }
                // Skips the whole element, children included; this is also how elements with other
                // names are ignored.
                reader.Skip();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            Write(writer, "Face", "Race", Race, "Sex", Sex, "SkinType", SkinType, "Custom", Custom);
            foreach (KeyValuePair<string, string> color in Colors)
            {
                Write(writer, "Color", "Name", color.Key, "Value", color.Value);
            }
            foreach (FacePart part in Parts)
            {
                Write(writer, "Part", "Name", part.Name, "Variation", part.Variation);
            }
        }

        /// <summary>
        /// Attributes alternate name and value: "Name", "Hair", "Value", "Brown" gives Name=Hair
        /// and Value=Brown, and an odd count throws IndexOutOfRangeException on the missing value.
        /// </summary>
        static void Write(XmlWriter writer, string element, params string[] attributes)
        {
            writer.WriteStartElement(element);
            for (int i = 0; i < attributes.Length; i += 2)
            {
                writer.WriteAttributeString(attributes[i], attributes[i + 1]);
            }
            writer.WriteEndElement();
        }
    }
}
