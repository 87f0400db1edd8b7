/*
 * Stand-in for the callback types of the Facebook SDK for Unity (6.x): FacebookDelegate, InitDelegate
 * and the enum Facebook.HttpMethod.
 */
public delegate void FacebookDelegate(FBResult result);

public delegate void InitDelegate();

namespace Facebook
{
	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
	}
}
