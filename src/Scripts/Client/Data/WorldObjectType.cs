/*
 * Holds the per-type data assets for world objects, loaded once from Resources under
 * "WorldObjects" and cached in a static array that FindType searches by asset name. BindToTileset
 * must run after a tileset loads and before IconAnimations is read, because it fills each type's
 * animation indices from its icon names.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class WorldObjectType : ScriptableObject
{
    public WorldObjectBaseType BaseType;
    public string[] IconNames;
    private int[] m_iconAnimations;
	public TextAsset NamePrefixes;
	public TextAsset NameSuffixes;
	public TextAsset NameBase;
	public Transform UI;
    public string Description;
    public string ClearDescription;
    public string InteractiveDescription;

    private static List<WorldObjectType>[] s_terrainObjects;
    private static WorldObjectType[] s_types;

    public string Name { get { return name; } }
    public int[] IconAnimations { get { return m_iconAnimations; } }

    public static WorldObjectType[] GetTypes()
    {
        if (s_types == null)
        {
            // Resources.LoadAll returns plain objects, so each is cast. The array is built on the
            // first call only, and later calls return the same cached array.
            WorldObjectType[] items = Array.ConvertAll(Resources.LoadAll("WorldObjects", typeof (WorldObjectType)), o => (WorldObjectType) o);
            s_types = items;
        }
        return s_types;
    }

    public static WorldObjectType FindType(string name)
    {
        // Matches the asset name exactly and returns the first hit, or null when no type has that
        // name.
        return Array.Find(GetTypes(), t => t.Name == name);
    }

    /// <summary>
    /// Binds the static item icons to the given tileset once loaded
    /// </summary>
    /// <param name="tileSet"></param>
    public static void BindToTileset(AnimatedTextureAtlas tileSet)
    {
        //Bind icons to any item with an icon specified
        foreach (WorldObjectType type in GetTypes())
        {
            type.m_iconAnimations = new int[type.IconNames.Length];
            for (int i = 0; i < type.IconNames.Length; ++i)
            {
                // Icon names are lowercased before lookup, and a name the tileset lacks throws,
                // which stops binding for any types after this one.
                string icon = type.IconNames[i].ToLowerInvariant();
                int index = tileSet.FindAnimationIndex(icon);
                if (index == -1)
                    throw new Exception(type.Name + " Invalid Tile Icon: " + icon);
                type.m_iconAnimations[i] = index;
            }
        }
    }
}
