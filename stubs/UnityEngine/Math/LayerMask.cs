// Stand-in for Unity's LayerMask (UnityEngine): layer bit masks and a fixed table of the project's layer names.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        // Unity's built-in layers plus the ones the game names (GameManager.Layers uses 10..12).
        static readonly Dictionary<string, int> s_layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
            { "MonsterInfo", 8 }, { "Creature", 10 }, { "Item", 11 }, { "SolidItem", 12 },
        };

        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int mask) => new LayerMask { value = mask };

        // The layer's index, or -1 for a name the project does not define.
        public static int NameToLayer(string layerName) => s_layers.TryGetValue(layerName, out int layer) ? layer : -1;
    }
}
