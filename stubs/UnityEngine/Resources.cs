// Stand-in for Unity's Resources, TextAsset and ScriptableObject: text assets read from the Resources folder beside the program.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public sealed class Resources
	{
		/// <summary>A TextAsset from &lt;base directory&gt;/Resources/&lt;path&gt;.json or .txt; null if there is none.</summary>
		public static T Load<T>(string path) where T : Object
		{
			if (!typeof(T).IsAssignableFrom(typeof(TextAsset)))
			{
				return null;
			}
			foreach (string ext in new[] { ".json", ".txt" })
			{
				string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
				if (File.Exists(file))
				{
					return (T)(Object)new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
				}
			}
			return null;
		}

		public static void UnloadAsset(Object assetToUnload) { }

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { m_done = true }; }
	}

	public class TextAsset : Object
	{
		readonly string m_text;

		public TextAsset() : this("") { }
		public TextAsset(string text) { m_text = text ?? ""; }

		public string text { get { return m_text; } }
		public byte[] bytes { get { return Encoding.UTF8.GetBytes(m_text); } }
		public override string ToString() { return m_text; }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
	}
}
