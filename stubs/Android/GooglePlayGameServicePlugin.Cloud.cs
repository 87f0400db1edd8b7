/*
 * Stands in for the cloud-save half of the phone build's Google Play Games services plug-in, the
 * Java class com.valbezo.googleplaygameservice.GooglePlayGameServicePlugin (the rest of the class is
 * in GooglePlayGameServicePlugin.cs). The cloud copy of the save is kept in googleplaycloud.json in
 * the data folder (GAME_DATA_DIR, default ./gamedata). GAME_CLOUD_SAVE names a file holding another
 * device's copy: whenever its text is new to the cloud, that device has just written it, so a read
 * takes it as the cloud copy and a write made before reading it meets a conflict, to be resolved
 * with the version token it gave. The phone's Google account is used: the cloud calls need no
 * sign-in. It answers the game as the phone does, with a message to the GameObject
 * "ValbezoDistantSaveCloudAndroidManager": OnStateRetrieved(status), status "0" success or "4"
 * unknown error (the order of EDistantUserSettingsGooglePlayResult), or OnStateConflict(token).
 */
using System;
using System.IO;
using System.Text;
using System.Text.Json;

namespace StubsAndroid
{
	public partial class GooglePlayGameServicePlugin
	{
		private const string _cloudManagerName = "ValbezoDistantSaveCloudAndroidManager";
		private const string _cloudFileName = "googleplaycloud.json";
		private const string _statusSuccess = "0";
		private const string _statusUnknownError = "4";

		private class CloudState
		{
			/// <summary>The save's JSON text, empty while nothing was saved.</summary>
			public string state { get; set; } = string.Empty;
			/// <summary>The other device's copy the cloud last took in.</summary>
			public string otherDeviceCopy { get; set; } = string.Empty;
		}

		private int _conflictCount = 0;
		private string _conflictToken;
		private string _conflictLocalState;
		private string _conflictServerState;

		#region Cloud save
		public void save(byte[] data)
		{
			string text = Encoding.UTF8.GetString(data);
			CloudState cloud = LoadCloud();
			string other = NewOtherDeviceCopy(cloud);
			if (other != null)
			{
				_conflictToken = "version" + (++_conflictCount);
				_conflictLocalState = text;
				_conflictServerState = other;
				Log("save: another device wrote the cloud copy first, conflict " + _conflictToken);
				Unity.SendMessage(_cloudManagerName, "OnStateConflict", _conflictToken);
				return;
			}
			cloud.state = text;
			SaveCloud(cloud);
			Log("save: " + data.Length + " bytes written to the cloud");
			Unity.SendMessage(_cloudManagerName, "OnStateRetrieved", _statusSuccess);
		}

		public void getDistantSave()
		{
			CloudState cloud = LoadCloud();
			string other = NewOtherDeviceCopy(cloud);
			if (other != null)
			{
				cloud.state = other;
				cloud.otherDeviceCopy = other;
				SaveCloud(cloud);
				Log("getDistantSave: the cloud copy was written by another device");
			}
			Log("getDistantSave: " + cloud.state.Length + " bytes in the cloud");
			Unity.SendMessage(_cloudManagerName, "OnStateRetrieved", _statusSuccess);
		}

		/// <summary>The cloud copy, "{}" while nothing was saved.</summary>
		public byte[] retrieveState()
		{
			return Encoding.UTF8.GetBytes(OrEmptySave(LoadCloud().state));
		}

		/// <summary>0: the copy this device tried to save; 1: the cloud's copy it conflicted with.</summary>
		public byte[] retrieveConflictState(int which)
		{
			return Encoding.UTF8.GetBytes(OrEmptySave(which == 0 ? _conflictLocalState : _conflictServerState));
		}

		public void resolveConflict(byte[] data, string versionToken)
		{
			if (_conflictToken == null || versionToken != _conflictToken)
			{
				Log("resolveConflict: unknown version token " + versionToken);
				Unity.SendMessage(_cloudManagerName, "OnStateRetrieved", _statusUnknownError);
				return;
			}
			CloudState cloud = LoadCloud();
			cloud.state = Encoding.UTF8.GetString(data);
			cloud.otherDeviceCopy = _conflictServerState;
			SaveCloud(cloud);
			Log("resolveConflict " + versionToken + ": " + data.Length + " bytes written to the cloud");
			_conflictToken = null;
			_conflictLocalState = null;
			_conflictServerState = null;
			Unity.SendMessage(_cloudManagerName, "OnStateRetrieved", _statusSuccess);
		}
		#endregion

		#region Cloud file
		private static string OrEmptySave(string state)
		{
			return string.IsNullOrEmpty(state) ? "{}" : state;
		}

		/// <summary>The text of GAME_CLOUD_SAVE when the cloud has not taken it in yet, else null.</summary>
		private static string NewOtherDeviceCopy(CloudState cloud)
		{
			string path = Environment.GetEnvironmentVariable("GAME_CLOUD_SAVE");
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				return null;
			}
			string text = File.ReadAllText(path).Trim();
			return text.Length == 0 || text == cloud.otherDeviceCopy ? null : text;
		}

		private static string CloudFilePath
		{
			get { return Path.Combine(UnityEngine.Application.DataDirectory, _cloudFileName); }
		}

		private static CloudState LoadCloud()
		{
			string path = CloudFilePath;
			if (!File.Exists(path))
			{
				return new CloudState();
			}
			return JsonSerializer.Deserialize<CloudState>(File.ReadAllText(path)) ?? new CloudState();
		}

		private static void SaveCloud(CloudState cloud)
		{
			Directory.CreateDirectory(UnityEngine.Application.DataDirectory);
			File.WriteAllText(CloudFilePath, JsonSerializer.Serialize(cloud, new JsonSerializerOptions { WriteIndented = true }));
		}
		#endregion
	}
}
