/*
 * Holds the class and monster lists as a singleton that persists across scene loads. The first
 * instance to wake becomes Instance, and later ones leave it unchanged.
 */
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;

public class ClassManager : MonoBehaviour {
    public List<CharacterClass> Classes;
    public List<MonsterClass> Monsters;
    public List<CharacterClass> BaseClasses;
    public List<CharacterClass> RecruitableClasses;
    public List<CharacterClass> BaseHumanClasses;
    public CharacterClass BlankClass;
    public static ClassManager Instance;

    void Awake() {
        if (null == Instance) {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    public CharacterClass FindClass(string name) {
        // Searches only Classes and returns null when no name matches.
        return Classes.Find(c => c.Name == name);
    }
}
