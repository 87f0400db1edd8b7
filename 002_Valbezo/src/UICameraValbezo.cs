/*
 * Extends UICamera with a static DisableAllInputs flag that is shared by all instances and can be
 * read and set from anywhere.
 */
using UnityEngine;

public class UICameraValbezo : UICamera
{
	
	static bool _bDisableAllInputs = false;
	static public bool DisableAllInputs {

		get { return _bDisableAllInputs; }
		set { _bDisableAllInputs = value;}
	}

}
