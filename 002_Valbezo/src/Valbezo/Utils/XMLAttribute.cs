/*
 * One name="value" attribute of an XMLElement.
 */
namespace Valbezo.Utils
{
	public class XMLAttribute
	{
		public string name;
		public string value;

		public XMLAttribute(string name, string value)
		{
			this.name = name;
			this.value = value;
		}
	}
}
