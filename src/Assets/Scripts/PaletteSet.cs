using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Palettes of palette-swapped sprites: the animation frames, their masks,
/// and the palette texture that holds one palette a row.
/// </summary>
public class PaletteSet : ScriptableObject
{
	[Serializable]
	public class Entry
	{
		/// <summary>
		/// The palette's name, as in SpriteAnimator.CurrentPalette.
		/// </summary>
		public string Name;

		/// <summary>
		/// The palette's row in the palette texture, as a texture coordinate.
		/// </summary>
		public float UV;
	}

	public AnimatedTextureAtlas Animations;
	public TextureAtlas Masks;
	public Texture2D Palette;
	public List<Entry> Palettes;
}
