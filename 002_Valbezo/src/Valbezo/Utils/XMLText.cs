/*
 * A text node of the tree XMLParser builds: the trimmed text as value.
 */
using System.Collections.Generic;

namespace Valbezo.Utils
{
	public class XMLText : IXMLNode
	{
		private string _text;
		/// <summary>
		/// These empty lists are static, so every text node returns the same two instances.
		/// Anything added to a text node's Attributes or Children would show on every text node.
		/// </summary>
		private static readonly List<XMLAttribute> _noAttributes = new List<XMLAttribute>();
		private static readonly List<IXMLNode> _noChildren = new List<IXMLNode>();

		public XMLText(string text)
		{
			_text = text;
		}

		public XMLNodeType type { get { return XMLNodeType.TEXT; } }
		public string value { get { return _text; } }
		public List<XMLAttribute> Attributes { get { return _noAttributes; } }
		public List<IXMLNode> Children { get { return _noChildren; } }

		public override string ToString()
		{
			return _text;
		}
	}
}
