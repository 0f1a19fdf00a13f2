/*
 * Holds a texture and its named regions, each with a pixel and a UV rectangle; a name lookup gives
 * the first match's index or -1, or its entry or null.
 */
using UnityEngine;
using System;

[Serializable]
public class TextureAtlasEntry
{
	public string Name;
	public Rect Rect;
	public Rect UvRect;
}

[Serializable]
public class TextureAtlas : ScriptableObject
{
	public Texture2D Texture;
	public TextureAtlasEntry[] Entries;
	
	public int Value;

	public int FindIndex(string name)
	{
		return Array.FindIndex(Entries, e => e.Name == name);
	}
	
	public TextureAtlasEntry FindEntry(string name)
	{
		int index = FindIndex(name);
		return index != -1 ? Entries[index] : null;
	}
}
