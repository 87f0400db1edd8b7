/*
 * A singleton social-sharing system: once Initialize has read whether the sharing plugin is
 * enabled, it forwards share, show and hide requests to the native plugin. The plugin singleton is
 * fetched anew on each call, and every request is ignored while the system is disabled.
 */
using UnityEngine;
using System;
 
namespace Valbezo 
{
	public class GooglePlusSystem : ISystem
	{
		private static GooglePlusSystem _instance = null;
		public static GooglePlusSystem Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new GooglePlusSystem();
				}
				return _instance;
			}
		}
		
		/// <summary>
		/// The enabled state is read only when a callback is given; with null, IsEnable keeps its
		/// default false and every display call does nothing.
		/// </summary>
		public void Initialize(Action callback) 
		{
			if (callback != null)
			{
				IsEnable = PlatformBridge.Instance.IsPluginEnabled("valbezo.googleplus");
				callback();
			}
		}
		
		/// <summary>
		/// Set only by Initialize; the three display methods check it before any native call.
		/// </summary>
		public bool IsEnable
		{
			get;
			private set;
		}
		
		public void DisplayShare()
		{
			if (IsEnable)
			{
				using (var pluginClass = new AndroidJavaClass("com.valbezo.googleplus.GooglePlusPlugin"))
				{
					AndroidJavaObject googlePlusPlugin = pluginClass.CallStatic<AndroidJavaObject>("instance");					
					
					ValbezoDebug.Log("[GooglePlus] JNI call googleShare");
					googlePlusPlugin.Call("googleShare");
				}
			}
		}	


    public void DisplayPlus()
		{
			if (IsEnable)
			{
				using (var pluginClass = new AndroidJavaClass("com.valbezo.googleplus.GooglePlusPlugin"))
				{
					AndroidJavaObject googlePlusPlugin = pluginClass.CallStatic<AndroidJavaObject>("instance");					

					
					ValbezoDebug.Log("[GooglePlus] JNI call googleShare");
					googlePlusPlugin.Call("googlePlus");
				}
			}
		}	

		  public void HidePlus()
		{
			if (IsEnable)
			{
				using (var pluginClass = new AndroidJavaClass("com.valbezo.googleplus.GooglePlusPlugin"))
				{
					AndroidJavaObject googlePlusPlugin = pluginClass.CallStatic<AndroidJavaObject>("instance");					
					
					ValbezoDebug.Log("[GooglePlus] JNI call googleShare");
					googlePlusPlugin.Call("googlePlusHide");
				}
			}
		}	
	}
}
