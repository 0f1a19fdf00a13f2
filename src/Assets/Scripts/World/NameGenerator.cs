using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Makes names: heroes from syllables that suit their race and sex, world objects from their type's name lists.
/// </summary>
public static class NameGenerator
{
	// Per race: first syllables, middle syllables, male endings, female endings
	private static readonly Dictionary<string, string[][]> s_syllables = new Dictionary<string, string[][]>
	{
		{ "Human", new[] {
			new[] { "Al", "Bran", "Cor", "Dar", "El", "Fen", "Gar", "Hal", "Jor", "Kel", "Lor", "Mar", "Nor", "Per", "Ros", "Sel", "Tor", "Val", "Wil" },
			new[] { "a", "e", "i", "o", "an", "el", "or", "ri" },
			new[] { "ric", "don", "mund", "bert", "win", "gar", "ius", "an", "ald" },
			new[] { "a", "ia", "wen", "eth", "lyn", "ra", "elle", "is", "ine" } } },
		{ "Lizard", new[] {
			new[] { "Ssa", "Ka", "Zith", "Sha", "Ix", "Tzo", "Vres", "Hiss", "Skar" },
			new[] { "a", "i", "ith", "ka", "ze" },
			new[] { "ak", "ix", "sk", "thar", "rak", "zul" },
			new[] { "issa", "sha", "ith", "esh", "ra" } } },
		{ "Golem", new[] {
			new[] { "Gran", "Bas", "Kor", "Mag", "Ob", "Quar", "Slat", "Brum", "Fer" },
			new[] { "o", "a", "ul", "i", "ro" },
			new[] { "ite", "lith", "ok", "um", "ar", "tus" },
			new[] { "ite", "ia", "ona", "ara", "ine" } } },
	};

	/// <summary>
	/// A hero name for the race and sex of the portrait (human syllables for a race that has none of its own).
	/// </summary>
	public static string GenteratePlayerName(PortraitSettings portrait)
	{
		string[][] syllables;
		if (!s_syllables.TryGetValue(portrait.Parts.Race, out syllables))
			syllables = s_syllables["Human"];

		string name = syllables[0].FromArray();
		if (MyRandom.Value < 0.5f)
			name += syllables[1].FromArray();
		return name + syllables[portrait.Parts.Sex == "Female" ? 3 : 2].FromArray();
	}

	/// <summary>
	/// A random prefix, base and suffix from the type's name lists (one fragment a line, joined as written);
	/// the type's own name when it has no lists.
	/// </summary>
	public static string GenerateName(WorldObjectType type)
	{
		if (type.NamePrefixes == null && type.NameBase == null && type.NameSuffixes == null)
			return type.Name;

		return PickLine(type.NamePrefixes) + PickLine(type.NameBase) + PickLine(type.NameSuffixes);
	}

	private static string PickLine(TextAsset list)
	{
		if (list == null)
			return string.Empty;

		return list.text.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Trim().Length > 0).FromArray() ?? string.Empty;
	}
}
