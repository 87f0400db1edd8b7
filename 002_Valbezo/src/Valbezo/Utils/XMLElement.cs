/*
 * An element of the tree XMLParser builds: its tag name as value, its attributes in document
 * order, and its element and text children.
 */
using System.Collections.Generic;

namespace Valbezo.Utils
{
	public class XMLElement : IXMLNode
	{
		private string _name;
		private List<XMLAttribute> _attributes = new List<XMLAttribute>();
		private List<IXMLNode> _children = new List<IXMLNode>();

		public XMLElement(string name)
		{
			_name = name;
		}

		public XMLNodeType type { get { return XMLNodeType.Element; } }
		public string value { get { return _name; } }
		public List<XMLAttribute> Attributes { get { return _attributes; } }
		public List<IXMLNode> Children { get { return _children; } }

		public override string ToString()
		{
			return "<" + _name + ">";
		}
	}
}
