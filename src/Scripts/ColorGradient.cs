using UnityEngine;

namespace FaceBlender
{
    /// <summary>
    /// A colour of a colour set: tints a grey part, intensity 0..1 running through the stops from dark to light.
    /// </summary>
    public class ColorGradient
    {
        public Color[] Colors;

        public ColorGradient(Color[] colors)
        {
            Colors = colors;
        }

        public Color GetColor(float intensity)
        {
            float t = Mathf.Clamp01(intensity) * (Colors.Length - 1);
            int i = Mathf.Min((int)t, Colors.Length - 2);
            return i < 0 ? Colors[0] : Color.Lerp(Colors[i], Colors[i + 1], t - i);
        }
    }
}
