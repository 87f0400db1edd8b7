/*
 * Kinds of node in the tree XMLParser builds. Callers spell the element kind two ways; both
 * names are one value.
 */
namespace Valbezo.Utils
{
	public enum XMLNodeType
	{
		Element,
		TEXT,
		ELEMENT = Element
	}
}
