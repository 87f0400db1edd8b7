/*
 * A node of the tree XMLParser builds: an element (value = tag name) or a text (value = the
 * trimmed text, no attributes or children).
 */
using System.Collections.Generic;

namespace Valbezo.Utils
{
	public interface IXMLNode
	{
		XMLNodeType type { get; }
		string value { get; }
		List<XMLAttribute> Attributes { get; }
		List<IXMLNode> Children { get; }
	}
}
