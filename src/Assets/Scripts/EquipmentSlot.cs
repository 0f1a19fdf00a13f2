/*
 * Holds one item per equipment slot, mapping each EquipmentSlots value to its field. SetItem
 * refuses items whose Location does not fit the slot. The XML methods store the set as seven
 * strings in slot order, built and parsed by ItemGenerator. Being a struct, a copy has its own
 * slot fields, so a change made through a copy does not reach the original.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;

public struct EquipmentSet : IXmlSerializable {
    public EquippableItem Head;
    public EquippableItem Torso;
    public EquippableItem Hands;
    public EquippableItem Feet;
    public EquippableItem MainHand;
    public EquippableItem OffHand;
    public EquippableItem Accessory;

    public EquippableItem GetItem(EquipmentSlots slot) {
        switch (slot) {
            case EquipmentSlots.Head:
                return Head;
            case EquipmentSlots.Torso:
                return Torso;
            case EquipmentSlots.Hands:
                return Hands;
            case EquipmentSlots.Feet:
                return Feet;
            case EquipmentSlots.MainHand:
                return MainHand;
            case EquipmentSlots.OffHand:
                return OffHand;
            case EquipmentSlots.Accessory:
                return Accessory;
        }

        // An EquipmentSlots value outside the seven cases yields an empty slot.
        return null;
    }

    /// <summary>
    /// Null always clears the slot, while a mismatched item is silently ignored; for example, a
    /// Shield passed for MainHand leaves MainHand unchanged. MainHand accepts both Weapon and
    /// Weapon2H.
    /// </summary>
    public void SetItem(EquipmentSlots slot, EquippableItem item) {
        switch (slot) {
            case EquipmentSlots.Head:
                if(null == item || item.Location == EquipmentType.Head) {
                    Head = item;
                }
                break;
            case EquipmentSlots.Torso:
                if (null == item || item.Location == EquipmentType.Torso) {
                    Torso = item;
                }
                break;
            case EquipmentSlots.Hands:
                if (null == item || item.Location == EquipmentType.Hands) {
                    Hands = item;
                }
                break;
            case EquipmentSlots.Feet:
                if (null == item || item.Location == EquipmentType.Feet) {
                    Feet = item;
                }
                break;
            case EquipmentSlots.MainHand:
                if (null == item || item.Location == EquipmentType.Weapon || item.Location == EquipmentType.Weapon2H) {
                    MainHand = item;
                }
                break;
            case EquipmentSlots.OffHand:
                if (null == item || item.Location == EquipmentType.Shield) {
                    OffHand = item;
                }
                break;
            case EquipmentSlots.Accessory:
                if (null == item || item.Location == EquipmentType.Accessory) {
                    Accessory = item;
                }
                break;
        }
    }


    #region IXmlSerializable Members

    public System.Xml.Schema.XmlSchema GetSchema() {
        return null;
    }

    public void ReadXml(System.Xml.XmlReader reader) {
        reader.MoveToContent();
        reader.ReadStartElement();
        if (!reader.IsEmptyElement) {
            // Expects at least seven entries, entry i being slot (EquipmentSlots)i as WriteXml
            // writes them; an empty string leaves that slot unset.
            List<string> serializedItems = reader.Read<List<string>>();
            for (int i = 0; i < 7; i++) {
                if (string.Empty != serializedItems[i]) {
                    EquippableItem item = (EquippableItem)ItemGenerator.DeserializeItem(serializedItems[i]);
                    // Routing through SetItem drops any deserialized item whose Location doesn't
                    // match its slot.
                    SetItem((EquipmentSlots)i, item);
                }
            }
        }
    }

    public void WriteXml(System.Xml.XmlWriter writer) {
        // Writes vacant slots as empty strings so every slot keeps its position in the list.
        List<String> serializedItems = new List<string>(7);
        for (int i = 0; i < 7; i++) {
            EquippableItem eq = GetItem((EquipmentSlots)i);
            if(null != eq) {
                serializedItems.Add(ItemGenerator.SerializeItem(eq));
            } else {
                serializedItems.Add(string.Empty);
            }
        }
        writer.Write(serializedItems);
    }

    #endregion
}
