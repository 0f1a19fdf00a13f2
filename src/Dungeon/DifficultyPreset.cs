/*
 * Difficulty presets hold small integer indices, and a shared DifficultySettings asset turns them
 * into concrete values. GetPresets loads every preset asset once and caches the array.
 * CreateDifficulty uses each index to read the matching value array and builds a plain
 * DifficultySetting, which then scales XP, treasure quality and town income. Presets also read and
 * write themselves as XML, with a fix-up for saves older than version 22.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

public class DifficultyPreset : ScriptableObject, IXmlSerializable {
	/// <summary>
	/// Static cache filled on the first GetPresets call and kept for the process lifetime; an empty
	/// load still caches an empty array.
	/// </summary>
	private static DifficultyPreset[] s_settings;

	public string Name = "Custom";
	public string Description = "Custom Game";
	/// <summary>
	/// These integers are indices into the arrays of DifficultySettings, not the values themselves.
	/// </summary>
	public int StartingResources = 3;
	public int DungeonDistanceFactor = 2;
	public int MonsterLevelScale = 2;
	public int MonsterScale = 2;
	public int XpRate = 2;
	public int ItemQuality = 1;
	[SaveLoadVersion(22)]
	public int GoldRate = 2;
	[SaveLoadVersion(22)]
	public int CrystalRate = 2;

	public static DifficultyPreset[] GetPresets() {
		if (s_settings == null) {
			var settings = Array.ConvertAll(Resources.LoadAll("DifficultySettings/Presets", typeof(DifficultyPreset)), o => (DifficultyPreset)o);
			s_settings = settings;
		}
		return s_settings;
	}

	/// <summary>
	/// Returns null when no loaded preset is named "Normal", since Array.Find yields the default
	/// for no match.
	/// </summary>
	public static DifficultyPreset GetDefaultPreset() {
		return Array.Find(GetPresets(), s => s.Name == "Normal");
	}

	/// <summary>
	/// Copies every index field into a new ScriptableObject instance, so editing the copy leaves
	/// the cached preset untouched.
	/// </summary>
	public DifficultyPreset Clone() {
		var result = ScriptableObject.CreateInstance<DifficultyPreset>();
		result.Name = Name;
		result.Description = Description;
		result.StartingResources = StartingResources;
		result.DungeonDistanceFactor = DungeonDistanceFactor;
		result.MonsterLevelScale = MonsterLevelScale;
		result.MonsterScale = MonsterScale;
		result.XpRate = XpRate;
		result.ItemQuality = ItemQuality;
		result.GoldRate = GoldRate;
		result.CrystalRate = CrystalRate;
		return result;
	}

	public DifficultySetting CreateDifficulty() {
		// `as` gives null if the asset is missing or of another type. Any index outside its array
		// throws IndexOutOfRangeException in the initializer below.
		var settings = Resources.Load("DifficultySettings/DifficultyPresets", typeof(DifficultySettings)) as DifficultySettings;
		// Both monster entries are looked up once per field. For example, MonsterLevelScale 2
		// reads all four level values from MonsterLevelScaleSettings[2].
		var result = new DifficultySetting() {
			StartingResources = settings.StartingResources[this.StartingResources],
			XpRate = settings.XpRates[this.XpRate],
			ItemQuality = settings.ItemQualities[this.ItemQuality],
			GoldRate = settings.GoldRates[this.GoldRate],
			CrystalRate = settings.CrystalRates[this.CrystalRate],
			DungeonDistanceFactor = settings.DungeonDistanceFactors[this.DungeonDistanceFactor],
			MonsterScaleBaseLevel = settings.MonsterLevelScaleSettings[this.MonsterLevelScale].MonsterScaleBaseLevel,
			MonsterAttrScaleBaseLevel = settings.MonsterLevelScaleSettings[this.MonsterLevelScale].MonsterAttrScaleBaseLevel,
			MonsterLevelStatsScale = settings.MonsterLevelScaleSettings[this.MonsterLevelScale].MonsterLevelStatsScale,
			MonsterLevelAttrScale = settings.MonsterLevelScaleSettings[this.MonsterLevelScale].MonsterLevelAttrScale,
			MonsterAttrScale = settings.MonsterScaleSettings[this.MonsterScale].MonsterAttrScale,
			MonsterStatsScale = settings.MonsterScaleSettings[this.MonsterScale].MonsterStatsScale
		};
		return result;
	}

#region IXmlSerializable
	public XmlSchema GetSchema() { return null; }
	public virtual void ReadXml(XmlReader reader) {
		Serialize.ReadObject(reader, typeof(DifficultyPreset), this);
		// Data saved before version 22 carries no gold or crystal index, so both are reset to
		// index 2, which matches the field defaults.
		if (SaveLoadXml.CurrentLoadingVersion < 22) {
			GoldRate = 2;
			CrystalRate = 2;
		}
	}
	public virtual void WriteXml(XmlWriter writer) { Serialize.WriteObject(writer, typeof(DifficultyPreset), this); }
#endregion
}

/// <summary>
/// Concrete difficulty values built by CreateDifficulty. Rates are percentages, where 100 means
/// unchanged.
/// </summary>
public class DifficultySetting {
	public string DisplayName;
	public string Description;
	public TownResources StartingResources;
	//Dungeon generation setting
	public int DungeonDistanceFactor = 3;
	//Monster Scaling
	public int MonsterScaleBaseLevel = 8;
	public float MonsterLevelStatsScale = 0.03f;
	public float MonsterStatsScale = 1.0f;
	public int MonsterAttrScaleBaseLevel = 8;
	public float MonsterLevelAttrScale = 0.02f;
	public float MonsterAttrScale = 1.0f;
	//item/xp rates
	public int XpRate = 100;
	public float ItemQuality = 1;
	public int GoldRate = 100;
	public int CrystalRate = 100;
	public int AdjustXp(int xp) {
		// Multiplies before dividing so small rates keep precision. For example, 250 xp at rate
		// 150 gives 375, and 7 xp at rate 50 truncates to 3.
		return xp * XpRate / 100;
	}
	public float AdjustTreasure(float magicQuality) {
		return magicQuality * ItemQuality;
	}
	public TownResources AdjustResources(TownResources resources) {
		// The returned object sets only Crystal and Gold, each scaled by its own percentage; for
		// example, Gold 30 at GoldRate 150 gives 45.
		return new TownResources() {
			Crystal = resources.Crystal * CrystalRate / 100,
			Gold = resources.Gold * GoldRate / 100
		};
	}
}

[System.Serializable]
public class MonsterLevelScaleSetting {
	public int MonsterScaleBaseLevel = 8;
	public float MonsterLevelStatsScale = 0.03f;
	public int MonsterAttrScaleBaseLevel = 8;
	public float MonsterLevelAttrScale = 0.02f;
}
[System.Serializable]
public class MonsterScaleSetting {
	public float MonsterStatsScale = 1.0f;
	public float MonsterAttrScale = 1.0f;
}


/// <summary>
/// Parallel lookup tables indexed by DifficultyPreset fields. Each value array has a matching names
/// array, which nothing in this code reads.
/// </summary>
public class DifficultySettings : ScriptableObject {
	public TownResources[] StartingResources;
	public string[] StartingResourceName;

	public int[] DungeonDistanceFactors;
	public string[] DungeonDistanceFactorNames;

	public MonsterLevelScaleSetting[] MonsterLevelScaleSettings;
	public string[] MonsterLevelScaleSettingNames;
	public MonsterScaleSetting[] MonsterScaleSettings;
	public string[] MonsterScaleSettingNames;

	public int[] XpRates;
	public string[] XpRateNames;
	public float[] ItemQualities;
	public string[] ItemQualityNames;
	public int[] GoldRates;
	public string[] GoldRateNames;
	public int[] CrystalRates;
	public string[] CrystalRateNames;
}
