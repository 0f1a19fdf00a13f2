/*
 * Texture atlas with named frame animations; lookups by name return the first matching entry, or
 * -1 or null when none matches.
 */
using System;
using UnityEngine;

[Serializable]
public class TextureAnimationEntry
{
    public string Name;
    public int NumFrames;
    public float FrameRate;
    public int[] Frames;

    /// <summary>
    /// Example: 8 frames with FrameRate 0.1 gives 0.8.
    /// </summary>
    public float Length { get { return NumFrames * FrameRate; } }
}

[Serializable]
public class AnimatedTextureAtlas : TextureAtlas
{
    public TextureAnimationEntry[] Animations;

    public int FindAnimationIndex(string name)
    {
        return Array.FindIndex(Animations, (e) => e.Name == name);
    }

    public TextureAnimationEntry FindAnimation(string name)
    {
        int k = FindAnimationIndex(name);
        if (k != -1)
        {
            return Animations[k];
        }
        return null;
    }
}
