/*
 * A small DOM reader over System.Xml: Parse gives the root element with its attributes, element
 * children and trimmed text children (whitespace-only text, comments and processing
 * instructions are left out), or null when the text is not well-formed XML.
 */
using System.Xml;

namespace Valbezo.Utils
{
	public class XMLParser
	{
		private string _content;

		public XMLParser(string content)
		{
			_content = content;
		}

		public XMLElement Parse()
		{
			if (string.IsNullOrEmpty(_content))
			{
				return null;
			}

			XmlDocument document = new XmlDocument();
			try
			{
				// Text assets may start with a byte order mark, which LoadXml refuses.
				document.LoadXml(_content.TrimStart('\uFEFF'));
			}
			catch (XmlException e)
			{
				ValbezoDebug.LogError("[XMLParser] Invalid XML: " + e.Message);
				return null;
			}

			return document.DocumentElement != null ? ConvertElement(document.DocumentElement) : null;
		}

		private static XMLElement ConvertElement(XmlElement source)
		{
			XMLElement element = new XMLElement(source.Name);
			foreach (XmlAttribute attribute in source.Attributes)
			{
				element.Attributes.Add(new XMLAttribute(attribute.Name, attribute.Value));
			}

			foreach (XmlNode child in source.ChildNodes)
			{
				if (child.NodeType == XmlNodeType.Element)
				{
					element.Children.Add(ConvertElement((XmlElement)child));
				}
				else if (child.NodeType == XmlNodeType.Text || child.NodeType == XmlNodeType.CDATA)
				{
					string text = child.Value.Trim();
					if (text.Length > 0)
					{
						element.Children.Add(new XMLText(text));
					}
				}
			}
			return element;
		}
	}
}
