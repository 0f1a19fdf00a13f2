/*
 * Describes one GUI button: name, tooltip text, key binding, options and icon. The icon comes from
 * the button's own atlas when Atlas is set and AtlasEntry is not -1. Otherwise it comes from the
 * shared GameUI icon set, looked up by IconType.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

[Serializable]
public class ButtonInfo
{
    public string Name;
    public string ToolInfo;
    public IconTypes IconType;
    public TextureAtlas Atlas;
    public int AtlasEntry;
    public KeyCommand Key;
    public GameUI.ButtonOptions Options;

    public bool HasIcon
    {
        get
        {
            return ((null != this.Atlas) && (this.AtlasEntry != -1)) || (this.IconType != IconTypes.None);
        }
    }

    public TextureAtlas AtlasTexture
    {
        get
        {
            if ((null != this.Atlas) && (this.AtlasEntry != -1))
            {
                return this.Atlas;
            }
            return GameUI.Icons;
        }
    }

    /// <summary>
    /// Uses the same test as AtlasTexture, so the entry is always read from the atlas that property
    /// returns.
    /// </summary>
    public TextureAtlasEntry TextureEntry
    {
        get
        {
            if ((null != this.Atlas) && (this.AtlasEntry != -1))
            {
                return this.Atlas.Entries[this.AtlasEntry];
            }
            return GameUI.FindIcon(this.IconType);
        }
    }
}
