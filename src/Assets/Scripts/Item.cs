/*
 * Base item asset with level, price and stacking data. Name shows a stack as StackCount + 1, so a
 * StackCount of 0 reads "name (1)". Subclasses override the icon type and tooltip.
 */
using UnityEngine;

public class Item : ScriptableObject {
    public int Level;
    public int Price;
    public bool Stackable;
    public int StackCount;
    public bool CanBuy = true;

    public string BaseName { get; set; }

    public string Name {
        get {
            if (Stackable) {
                return this.name + " (" + (StackCount + 1) + ")";
            }
            return this.name;
        }
    }

    public virtual string GetIconType() {
        return null;
    }

    public virtual string GetToolTip() {
        return string.Empty;
    }
}
