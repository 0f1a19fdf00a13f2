/*
 * Reads a text parts list into races, sexes, skin types and colour sets, and indexes the atlas
 * entries by name, so that it can build and edit a face description. NewFace must run first: it
 * sets FaceDescription, which every Get and Change method reads. A part's variations come from
 * atlas entry names, filtered by GetPartVariations on race, sex, part and either skin type or hair
 * colour. FitParts reruns that filter after each change so that each part keeps a variation that
 * still exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FaceBlender
{
    /// <summary>
    /// Composes faces from parts. The parts list describes them, one statement a line ('#' starts a comment):
    ///   color SET NAME RRGGBB...       a colour of a colour set: gradient stops from dark to light
    ///   race NAME                      starts a race
    ///   hairparts PART...              parts of the race whose variations end in _SKINTYPE
    ///   skinparts PART...              parts of the race whose variations end in _HAIRCOLOR
    ///   sex NAME                       starts a sex of the race
    ///   skin NAME SET=NAME,NAME...     a skin type of the sex and the colours it allows in each colour set
    ///   part NAME [SET] [bound=PART]   a part of the sex, drawn in the order listed, tinted by a colour set,
    ///                                  or always showing the variation of another part
    /// The art of a variation is the atlas entry RACE_SEX_PART_VARIATION.
    /// </summary>
    public class BlendedFace
    {
        /// <summary>
        /// One part statement: ColorSet is the colour set that tints the part (null for none), and
        /// BasePart is the part named by bound=.
        /// </summary>
        public class PartSet
        {
            public string Name;
            public string ColorSet;
            public string BasePart;

            public bool HasColor { get { return ColorSet != null; } }
            public bool IsBoundPart { get { return BasePart != null; } }
        }

        public class SkinType
        {
            public string Name;
            /// <summary>
            /// Maps each colour-set name to the colour names the skin allows, taken from
            /// SET=NAME,NAME options.
            /// </summary>
            public Dictionary<string, List<string>> ColorLists = new Dictionary<string, List<string>>();
        }

        public class Sex
        {
            public string Name;
            public Dictionary<string, PartSet> Parts = new Dictionary<string, PartSet>();
            public List<SkinType> SkinTypes = new List<SkinType>();
        }

        public class Race
        {
            public string Name;
            public List<Sex> Sexes = new List<Sex>();
            /// <summary>
            /// Skin names from all sexes of the race, each listed once, in the order first seen.
            /// </summary>
            public List<string> AllSkinTypes = new List<string>();
            public List<string> HairParts = new List<string>();
            public List<string> SkinParts = new List<string>();
        }

        public class ColorSet
        {
            public Dictionary<string, ColorGradient> Colors = new Dictionary<string, ColorGradient>();
        }

        public Dictionary<string, Race> Races = new Dictionary<string, Race>();
        public Dictionary<string, ColorSet> ColorSets = new Dictionary<string, ColorSet>();
        /// <summary>
        /// Atlas entries by name; a later entry with the same name replaces an earlier one.
        /// </summary>
        public Dictionary<string, TextureAtlasEntry> Parts = new Dictionary<string, TextureAtlasEntry>();
        /// <summary>
        /// Null until NewFace runs.
        /// </summary>
        public FaceParts FaceDescription;

        public BlendedFace(TextureAtlas atlas, string partsList)
        {
            foreach (TextureAtlasEntry entry in atlas.Entries)
            {
                Parts[entry.Name] = entry;
            }

            // These track the latest race and sex statements. Hairparts, skinparts and sex lines
            // need a race above them, and skin and part lines need a sex, or the null reference
            // throws.
            Race race = null;
            Sex sex = null;
            foreach (string line in partsList.Split('\n'))
            {
                // Drops everything after '#', then splits on spaces, tabs and carriage returns
                // with empty entries removed, so blank, comment-only and CRLF lines all work:
                // "part Beard HairColor bound=Hair # x" gives part, Beard, HairColor, bound=Hair.
                string[] words = line.Split('#')[0].Split(new char[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;

                switch (words[0])
                {
                    case "color":
                        // A colour set is created by its first colour line; a repeated colour name
                        // replaces its gradient.
                        if (!ColorSets.ContainsKey(words[1]))
                            ColorSets[words[1]] = new ColorSet();
                        ColorSets[words[1]].Colors[words[2]] = new ColorGradient(words.Skip(3).Select(ParseColor).ToArray());
                        break;
                    case "race":
                        // A repeated race name replaces the earlier race with an empty one.
                        race = Races[words[1]] = new Race { Name = words[1] };
                        break;
                    case "hairparts":
                        race.HairParts.AddRange(words.Skip(1));
                        break;
                    case "skinparts":
                        race.SkinParts.AddRange(words.Skip(1));
                        break;
                    case "sex":
                        sex = new Sex { Name = words[1] };
                        race.Sexes.Add(sex);
                        break;
                    case "skin":
                        SkinType skin = new SkinType { Name = words[1] };
                        foreach (string colors in words.Skip(2))
                        {
                            string[] list = colors.Split('=');
                            // Each option must contain '='; a set repeated on one line keeps its
                            // last list.
                            skin.ColorLists[list[0]] = list[1].Split(',').ToList();
                        }
                        sex.SkinTypes.Add(skin);
                        if (!race.AllSkinTypes.Contains(skin.Name))
                            race.AllSkinTypes.Add(skin.Name);
                        break;
                    case "part":
                        PartSet part = new PartSet { Name = words[1] };
                        foreach (string option in words.Skip(2))
                        {
                            // bound=Hair makes Hair the base part; any other option names the
                            // colour set, and the last one wins.
                            if (option.StartsWith("bound="))
                                part.BasePart = option.Substring(6);
                            else
                                part.ColorSet = option;
                        }
                        sex.Parts[part.Name] = part;
                        break;
                    default:
                        // Unknown statements are logged and skipped, and parsing goes on.
                        Debug.LogWarning("Unknown statement in parts list: " + line);
                        break;
                }
            }
        }

        static Color ParseColor(string hex)
        {
            // Base-16 parse of RRGGBB: "FF8000" gives red 255/255 = 1, green 128/255 ≈ 0.502 and
            // blue 0, with Color's default alpha of 1.
            int rgb = Convert.ToInt32(hex, 16);
            return new Color((rgb >> 16 & 255) / 255f, (rgb >> 8 & 255) / 255f, (rgb & 255) / 255f);
        }

        static T Pick<T>(IList<T> list)
        {
            return list[MyRandom.Range(0, list.Count)];
        }

        static string BaseName(string variation)
        {
            // "Long_Pale" gives "Long"; a name without an underscore stays whole.
            int i = variation.LastIndexOf('_');
            return i < 0 ? variation : variation.Substring(0, i);
        }

        public Race GetCurrentRace()
        {
            return Races[FaceDescription.Race];
        }

        public Sex GetSex(FaceParts parts)
        {
            return Races[parts.Race].Sexes.Find(s => s.Name == parts.Sex);
        }

        public Sex GetCurrentSex()
        {
            return GetSex(FaceDescription);
        }

        public string[] GetPartVariations(FaceParts parts, string partName)
        {
            Race race = Races[parts.Race];
            // For race Human, sex Male, part Hair listed in hairparts and skin type Pale, the
            // prefix is Human_Male_Hair_ and the suffix _Pale, so entry Human_Male_Hair_Long_Pale
            // yields Long_Pale. A part in neither list gets an empty suffix, which every name ends
            // with; a part in skinparts needs a HairColor colour, or the lookup throws.
            string prefix = parts.Race + "_" + parts.Sex + "_" + partName + "_";
            string suffix = race.HairParts.Contains(partName) ? "_" + parts.SkinType :
                race.SkinParts.Contains(partName) ? "_" + parts.Colors["HairColor"] : string.Empty;
            return Parts.Keys.Where(k => k.StartsWith(prefix) && k.EndsWith(suffix)).Select(k => k.Substring(prefix.Length)).ToArray();
        }

        public void NewFace(string race)
        {
            // Picks a random sex, then a random skin type of that sex.
            Sex sex = Pick(Races[race].Sexes);
            NewFace(race, sex.Name, Pick(sex.SkinTypes).Name);
        }

        public void NewFace(string race, string sexName, string skinName)
        {
            FaceDescription = new FaceParts { Race = race, Sex = sexName };
            Sex sex = GetCurrentSex();
            // An unknown skin name falls back to a random skin type of the sex.
            SkinType skin = sex.SkinTypes.Find(st => st.Name == skinName) ?? Pick(sex.SkinTypes);
            FaceDescription.SkinType = skin.Name;
            foreach (KeyValuePair<string, List<string>> colors in skin.ColorLists)
            {
                FaceDescription.Colors[colors.Key] = Pick(colors.Value);
            }
            foreach (PartSet part in sex.Parts.Values)
            {
                // Parts start with no variation and FitParts picks one at random. Parts still
                // without one, including bound parts whose base part got none, are dropped on the
                // next line.
                FaceDescription.Parts.Add(new FacePart { Name = part.Name });
            }
            FitParts();
            FaceDescription.Parts.RemoveAll(p => p.Variation == null);
        }

        public void ChangeSkinType(string skinName)
        {
            FaceDescription.SkinType = skinName;
            SkinType skin = GetCurrentSex().SkinTypes.Find(st => st.Name == skinName);
            foreach (KeyValuePair<string, List<string>> colors in skin.ColorLists)
            {
                string color;
                // A colour the new skin still allows is kept; a missing or disallowed one is
                // replaced at random.
                if (!FaceDescription.Colors.TryGetValue(colors.Key, out color) || !colors.Value.Contains(color))
                {
                    FaceDescription.Colors[colors.Key] = Pick(colors.Value);
                }
            }
            FitParts();
        }

        public void ChangeHairColor(string hairColor)
        {
            // The colour is not checked against the skin's list. FitParts refits because skinparts
            // variations end in the hair colour.
            FaceDescription.Colors["HairColor"] = hairColor;
            FitParts();
        }

        /// <summary>
        /// Gives each part a variation that the skin type and hair colour allow: its own, else the one of the same
        /// name, else one at random (a new part with none keeps none); bound parts take their base part's variation.
        /// </summary>
        void FitParts()
        {
            Sex sex = GetCurrentSex();
            // Every face part must be a part of the current sex, or the dictionary lookup throws.
            foreach (FacePart part in FaceDescription.Parts.Where(p => !sex.Parts[p.Name].IsBoundPart))
            {
                string[] variations = GetPartVariations(FaceDescription, part.Name);
                if (Array.IndexOf(variations, part.Variation) < 0)
                {
                    // Keeps the same base name when it can: changing the skin from Pale to Dark
                    // turns Long_Pale into Long_Dark if that entry exists.
                    string same = part.Variation == null ? null : Array.Find(variations, v => BaseName(v) == BaseName(part.Variation));
                    part.Variation = same ?? (variations.Length > 0 ? Pick(variations) : part.Variation);
                }
            }
            // Bound parts run in a second pass so that their base parts are already fitted.
            foreach (FacePart part in FaceDescription.Parts.Where(p => sex.Parts[p.Name].IsBoundPart))
            {
                FacePart basePart = FaceDescription.Parts.Find(p => p.Name == sex.Parts[part.Name].BasePart);
                // A missing base part leaves the bound part with no variation.
                part.Variation = basePart == null ? null : basePart.Variation;
            }
        }
    }
}
