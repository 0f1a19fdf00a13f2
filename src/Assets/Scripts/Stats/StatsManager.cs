/*
 * Holds lifetime player counters in PlayerStats and keeps one StatsManager component reachable
 * through the static Instance, with save and load hooks that take an XML writer and reader.
 */
using System;
using UnityEngine;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

[Serializable]
public class PlayerStats {
    public int DungeonsCleared;

    public int BattlesWon;
    public int BattlesLost;
    public int NumTimesKilled;

    public int DamageInflicted;
    public int DamageReceived;
    public int DamageHealed;

    public int NumAttacks;
    public int NumTimesHit;
    public int NumSkillUsed;

    public int TotalXp;
    public int TotalTurns;
}

public class StatsManager : MonoBehaviour {
    public static StatsManager Instance;

    /// <summary>
    /// A second StatsManager destroys its whole GameObject, and the first registered instance
    /// stays.
    /// </summary>
    private void Awake() {
        if (null != Instance) {
            Destroy(gameObject);
        } else {
            Instance = this;
        }
    }

    public void Save(XmlWriter writer) {
    }

    public void Load(XmlReader reader) {
    }
}
