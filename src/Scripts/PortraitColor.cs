using System;
using UnityEngine;

/// <summary>
/// A named skin or hair colour of the portraits, set in the editor.
/// </summary>
[Serializable]
public class PortraitColor
{
    public string Name;
    public Color Color;
}
