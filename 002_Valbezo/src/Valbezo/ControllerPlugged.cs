/*
 * Chooses a gamepad layout and maps GameInput values to Unity joystick KeyCodes.
 * CheckControllerPlugged asks PlatformBridge, in a fixed order, whether an input matching each
 * pad's name is enabled and keeps the first match; if none matches, the previous value stays. It
 * then rebuilds an eight-entry code table, and GetCode reads that table at the position given by
 * the GameInput value.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Valbezo
{
	public static class ControllerPlugged {
		
		/// <summary>
		/// NONE has no name and no table branch of its own, so it falls through to the XBOX layout.
		/// </summary>
		public enum Controllers
		{
			PLAYSTATION,
			PLAYSTATION_PC,
			XBOX,
			NONE
		};
		
		
		/// <summary>
		/// Y, A, X and B reuse values 0 to 3 of the direction entries, so for example GetCode(Y)
		/// and GetCode(UPBUTTON) both read slot 0 and return the same KeyCode.
		/// </summary>
		public enum GameInput {
			// joystick
			UPBUTTON,
			DOWNBUTTON,
			LEFTBUTTON,
			RIGHTBUTTON,
			
			Y = 0,
			A = 1,
			X = 2,
			B = 3,
			BACK = 4,
			START = 5
		};
		
		/// <summary>
		/// Public and mutable; the starting XBOX value is kept when detection finds nothing.
		/// </summary>
		public static Controllers _controllerPlugged = Controllers.XBOX;
		
		/// <summary>
		/// Empty until InitKeyCodeController first runs.
		/// </summary>
		static List<KeyCode> _controllerInputCode = new List<KeyCode>();
		
		public static void CheckControllerPlugged()
		{
			ValbezoDebug.Log("[ControllerPlugged] CheckControllerPlugged");
			// Order matters: when several pads report enabled, PLAYSTATION wins over
			// PLAYSTATION_PC, which wins over XBOX.
			if(PlatformBridge.Instance.IsInputEnabled(GetControllersName(Controllers.PLAYSTATION)))
			{
				ValbezoDebug.Log("[ControllerPlugged] PS3 controller is plugged");
				_controllerPlugged = Controllers.PLAYSTATION;
			}
			else if(PlatformBridge.Instance.IsInputEnabled(GetControllersName(Controllers.PLAYSTATION_PC)))
			{
				ValbezoDebug.Log("[ControllerPlugged] Config PS3 for PC controller is plugged");
				_controllerPlugged = Controllers.PLAYSTATION_PC;
			}
			else if(PlatformBridge.Instance.IsInputEnabled(GetControllersName(Controllers.XBOX)))
			{
				ValbezoDebug.Log("[ControllerPlugged] Config X-BOX controller is plugged");
				_controllerPlugged = Controllers.XBOX;
			}	
			
			InitKeyCodeController();
		}
		
		static string GetControllersName(Controllers controller)
		{
			switch (controller) {
			case Controllers.PLAYSTATION:
				return "PLAYSTATION";
			case Controllers.PLAYSTATION_PC:
				return "Motioninjoy";

			case Controllers.XBOX:
				return "360";
			default:
				return string.Empty;
			}
		}
		
		public static void InitKeyCodeController()
		{
			// Clearing first keeps the table at exactly eight entries across repeated calls.
			_controllerInputCode.Clear();
			
			// Worked example: with PLAYSTATION, GetCode(A) reads slot 1, which this branch fills
			// with JoystickButton2; the XBOX branch puts JoystickButton0 there.
			if(_controllerPlugged == Controllers.PLAYSTATION)
			{
				// Up, Down, Left, Right
				_controllerInputCode.Add(KeyCode.JoystickButton1);
				_controllerInputCode.Add(KeyCode.JoystickButton2);
				_controllerInputCode.Add(KeyCode.JoystickButton3);
				_controllerInputCode.Add(KeyCode.JoystickButton0);
				
				_controllerInputCode.Add(KeyCode.JoystickButton6);
				_controllerInputCode.Add(KeyCode.JoystickButton7);
				_controllerInputCode.Add(KeyCode.JoystickButton4);
				_controllerInputCode.Add(KeyCode.JoystickButton5);
			}else if(_controllerPlugged == Controllers.PLAYSTATION_PC){
				// Up, Down, Left, Right
				_controllerInputCode.Add(KeyCode.JoystickButton0);
				_controllerInputCode.Add(KeyCode.JoystickButton2);
				_controllerInputCode.Add(KeyCode.JoystickButton1);
				_controllerInputCode.Add(KeyCode.JoystickButton3);
				
				_controllerInputCode.Add(KeyCode.JoystickButton6);
				_controllerInputCode.Add(KeyCode.JoystickButton7);
				_controllerInputCode.Add(KeyCode.JoystickButton4);
				_controllerInputCode.Add(KeyCode.JoystickButton5);
				
			}else{
				// Up, Down, Left, Right
				_controllerInputCode.Add(KeyCode.JoystickButton3);
				_controllerInputCode.Add(KeyCode.JoystickButton0);
				_controllerInputCode.Add(KeyCode.JoystickButton2);
				_controllerInputCode.Add(KeyCode.JoystickButton1);
				
				_controllerInputCode.Add(KeyCode.JoystickButton6);
				_controllerInputCode.Add(KeyCode.JoystickButton7);
				_controllerInputCode.Add(KeyCode.JoystickButton4);
				_controllerInputCode.Add(KeyCode.JoystickButton5);
			}
			
		}
		
		public static KeyCode GetCode(GameInput input)
		{
			// Before any initialization no pad button is mapped, so no input reads a pad button.
			if(_controllerInputCode.Count > 0)
				return _controllerInputCode[(int)input];
			else
				return KeyCode.None;
		}
	}
}
