using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Downloaded avatar images by friend id. The raw bytes are kept in files under
/// persistentDataPath/ImageCache, so images survive a restart; a texture is rebuilt from them on
/// first use and kept in memory afterwards.
/// </summary>
public class ImageCache : SingletonMonoBehaviour<ImageCache>
{
	Dictionary<string, Texture2D> m_textures = new Dictionary<string, Texture2D>();

	static string Folder
	{
		get { return Path.Combine(Application.persistentDataPath, "ImageCache"); }
	}

	static string FilePath(string id)
	{
		return Path.Combine(Folder, Uri.EscapeDataString(id));
	}

	public bool IsImageInCache(string id)
	{
		return m_textures.ContainsKey(id) || File.Exists(FilePath(id));
	}

	/// <summary>Hands the texture over on a later frame; nothing is called for an id not in the cache.</summary>
	public IEnumerator GetImageFromCache(string id, Action<Texture2D> onLoaded)
	{
		yield return null;
		Texture2D texture;
		if (!m_textures.TryGetValue(id, out texture))
		{
			if (!File.Exists(FilePath(id)))
			{
				yield break;
			}
			texture = new Texture2D(2, 2);
			texture.LoadImage(File.ReadAllBytes(FilePath(id)));
			m_textures[id] = texture;
		}
		onLoaded(texture);
	}

	public void PutImageToCache(string id, Texture2D texture, byte[] rawBytes)
	{
		m_textures[id] = texture;
		Directory.CreateDirectory(Folder);
		File.WriteAllBytes(FilePath(id), rawBytes);
	}

	public void ClearCache()
	{
		m_textures.Clear();
		if (Directory.Exists(Folder))
		{
			Directory.Delete(Folder, true);
		}
	}
}
