/*
 * A no-op local notification driver: creating or deleting notifications does nothing, yet it
 * reports that notifications can be toggled.
 */
using UnityEngine;
using System; 

namespace Valbezo 
{
 	/* 
	*  Empty Android implementation of the LocalNotification
	*/
	public class FakeLocalNotificationDriver : LocalNotificationDriver
	{
		public FakeLocalNotificationDriver() 
		{
		}
		
		public void CreateNotification(string name, string description, DateTime fireDate, string iconResName, string soundResName)
		{
		}
		
		public void DeleteAllNotifications()
		{
		}
		
		public bool CanToggleNotifications { get { return true; } }
	}
}
