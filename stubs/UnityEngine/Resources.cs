/*
 * Stand-in for UnityEngine.Resources, TextAsset and AssetBundle of the Unity 4 engine. Resources
 * are files under the resources folder (env GAME_RESOURCES, default <program folder>/Resources);
 * a path names a file without its text-asset extension (.txt, .xml, .json, .bytes, .properties).
 * Only text assets exist: a load of any other type gives null.
 */
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] _bytes;

		public TextAsset()
		{
			_bytes = new byte[0];
		}

		internal TextAsset(string name, byte[] bytes)
		{
			this.name = name;
			_bytes = bytes;
		}

		/// <summary>The bytes read as UTF-8, without a byte order mark.</summary>
		public string text
		{
			get
			{
				string text = Encoding.UTF8.GetString(_bytes);
				return text.Length > 0 && text[0] == '\uFEFF' ? text.Substring(1) : text;
			}
		}

		public byte[] bytes
		{
			get { return _bytes; }
		}

		public override string ToString()
		{
			return text;
		}
	}

	public sealed class AssetBundle : Object
	{
	}

	public sealed class Resources
	{
		static readonly string[] Extensions = { "", ".txt", ".xml", ".json", ".bytes", ".properties" };

		/// <summary>env GAME_RESOURCES, default the Resources folder beside the program.</summary>
		internal static string Folder
		{
			get
			{
				string folder = Environment.GetEnvironmentVariable("GAME_RESOURCES");
				return string.IsNullOrEmpty(folder) ? Path.Combine(AppContext.BaseDirectory, "Resources") : folder;
			}
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			if(path == null || !systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
				return null;
			string basePath = Path.Combine(Folder, path);
			foreach(string extension in Extensions)
			{
				string file = basePath + extension;
				if(File.Exists(file))
					return new TextAsset(Path.GetFileName(path), File.ReadAllBytes(file));
			}
			return null;
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}
	}
}
