/*
 * Reads CSV text resources one row at a time. Parse loads the asset, skips its header line, splits
 * each later line on commas and passes the fields to the callback, then unloads the asset. The
 * Parse* helpers read a fixed run of fields starting at offset and move offset past them, so a
 * caller can chain them: six attributes, six state values, or seven resistances.
 */
using UnityEngine;
using System.IO;

public class CsvParser {
	public delegate void Parser(string[] parts);

	/// <summary>
	/// Easy way to read CSV.
	/// </summary>
	/// <param name="resourceName"></param>
	/// <param name="parser"></param>
	public static void Parse(string resourceName, Parser parser) {

		TextAsset resource = Resources.Load(resourceName) as TextAsset;

		using (StringReader reader = new StringReader(resource.text)) {

			// Skip header
			reader.ReadLine();

			string lineData = null;

			do {
				lineData = reader.ReadLine();

				if (lineData != null) {
					// Parse
					string[] parts = lineData.Split(',');

					parser(parts);
				}
			} while (lineData != null);
		}

		Resources.UnloadAsset(resource);
	}

	public static int ReadInt(string s) {
		int res;
		// An empty or non-numeric field gives 0, because TryParse sets the output to 0 when it
		// fails.
		int.TryParse(s, out res);

		return res;
	}

	public static CreatureAttributes ParseAttributes(string[] parts, ref int offset) {

		CreatureAttributes attr = new CreatureAttributes {
			Strength = ReadInt(parts[offset++]),
			Endurance = ReadInt(parts[offset++]),
			Agility = ReadInt(parts[offset++]),
			Speed = ReadInt(parts[offset++]),
			Intelligence = ReadInt(parts[offset++]),
			Will = ReadInt(parts[offset++])
		};

		return attr;
	}

	public static CreatureState ParseState(string[] parts, ref int offset) {

		CreatureState stat = new CreatureState {
			Attack = ReadInt(parts[offset++]),
			Defense = ReadInt(parts[offset++]),
			Dodge = ReadInt(parts[offset++]),
			Critical = ReadInt(parts[offset++]),
			HP = ReadInt(parts[offset++]),
			MP = ReadInt(parts[offset++])
		};

		// The CSV gives only HP and MP, so the maximums copy them and the creature starts at full
		// health and mana.
		stat.MaxHP = stat.HP;
		stat.MaxMP = stat.MP;

		return stat;
	}

	public static CreatureResistances ParseResistances(string[] parts, ref int offset) {

		CreatureResistances resist = new CreatureResistances
		{
			Neutral = ReadInt(parts[offset++]),
			Air = ReadInt(parts[offset++]),
			Earth = ReadInt(parts[offset++]),
			Fire = ReadInt(parts[offset++]),
			Water = ReadInt(parts[offset++]),
			Light = ReadInt(parts[offset++]),
			Dark = ReadInt(parts[offset++])
		};

		return resist;
	}
}
