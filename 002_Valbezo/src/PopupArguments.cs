/*
 * The arguments handed to a popup by NotificationsManager.AskForPopup. Callers pass an object[]
 * (converted implicitly) or a subclass carrying named fields (FbValidateSendHelpArgs).
 */

public class PopupArguments
{
	private object[] _arguments = null;

	public PopupArguments()
	{
	}

	public PopupArguments(object[] arguments)
	{
		_arguments = arguments;
	}

	/// <summary>
	/// Null for a subclass that carries its own fields.
	/// </summary>
	public object[] Arguments
	{
		get { return _arguments; }
	}

	/// <summary>
	/// A null array gives a null PopupArguments, so a popup sees null arguments either way.
	/// </summary>
	public static implicit operator PopupArguments(object[] arguments)
	{
		return arguments == null ? null : new PopupArguments(arguments);
	}
}
