/*
 * A menu element that answers the back input (Escape, Backspace, the pad's back button).
 */

public interface IValbezoMenu
{
	void OnBackActionCalled();
}
