/*
 * Lets the player step through the heroes in a town, rename them and edit their portraits. The
 * part list shows face categories; clicking one fills the variation list, and clicking a variation
 * writes it into the hero's portrait parts and clears the cached portrait texture. SetPartList
 * loads the selected hero's face description into the shared PortraitManager face generator, and
 * SelectPart and ChangePart then read race and sex from that generator, so SetPartList has to run
 * whenever the selected hero changes. Names edited in the text field are checked when the tab is
 * selected, when the hero changes and on destroy, and an empty name is put back to the name saved
 * when the hero list was first built.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterCustomizeTab : BuildingTab
{
    public string Description;

    /// <summary>
    /// Buttons drawn at the left and right edges of HeroArea that step through m_activeHeroes with
    /// wraparound.
    /// </summary>
    public ButtonInfo PrevHeroButton;
    public ButtonInfo NextHeroButton;

    public Rect HeroArea;
    public Rect PartsArea;
    public Rect VariationArea;

    public HeaderColumn[] PartHeaders;
    public HeaderColumn[] VariationHeaders;

    /// <summary>
    /// Dialog opened by the Import button; OnGUI casts the shown dialog to FileListUI.
    /// </summary>
    public UIDialog FileSelectDialog;

    public Vector2 LoadButtonPos;

    private ButtonInfo m_loadButton;

    /// <summary>
    /// Hero names captured the first time the hero list is built, kept in the same order as
    /// m_activeHeroes so index i restores the name of hero i.
    /// </summary>
    private List<string> m_originalNames;

    /// <summary>
    /// Index into m_activeHeroes; when it is at or past the end, SelectedHero returns null and the
    /// editing widgets are not drawn.
    /// </summary>
    private int m_selectedHero;
    /// <summary>
    /// Scroll offset of the part list, updated by GameUIEx.DrawList through its ref parameter.
    /// </summary>
    private int m_firstPart;
    /// <summary>
    /// Row index into m_partList; -1 means no part row is selected yet.
    /// </summary>
    private int m_selectedPart = -1;

    private int m_firstVariation;
    private int m_selectedVariation = -1;

    /// <summary>
    /// Name is the key that SelectPart and ChangePart branch on ("Gender", "SkinColor",
    /// "HairColor", "EyeColor" or a face part name), while DisplayName is only shown.
    /// </summary>
    private List<PrettyString> m_partList;
    private List<PrettyString> m_variationList;

    protected List<Creature> m_activeHeroes;

    /// <summary>
    /// Returns null when the index is out of range or when the entry is not a Character, because of
    /// the as-cast.
    /// </summary>
    Character SelectedHero
    {
        get
        {
            if (m_selectedHero < m_activeHeroes.Count)
            {
                return m_activeHeroes[m_selectedHero] as Character;
            }
            else
            {
                return null;
            }
        }
    }

    void OnDestroy()
    {
        ValidateNames();
    }
    /// <summary>
    /// Compares each hero with the original name at the same index and restores it when the current
    /// name is empty; it does nothing until UpdateCharacterList has saved the originals.
    /// </summary>
    void ValidateNames()
    {
        if (m_activeHeroes != null && m_originalNames != null)
        {
            // validate names for all characters by replacing bad ones with the original
            for (int i = 0; i < m_activeHeroes.Count; ++i)
            {
                Creature hero = m_activeHeroes[i];

                // update with original name if bad
                if (!IsValidName(hero.Name))
                {
                    hero.Name = m_originalNames[i];
                }
            }

        }
    }
    /// <summary>
    /// SetPartList runs first because it points the face generator at the new hero and clears the
    /// old part and variation selection.
    /// </summary>
    void SelectedHeroChanged()
    {
        // refresh the hero part list
        SetPartList();

        // if the newly selected one has a bad name, set it to the original
        if ((SelectedHero != null) && !IsValidName(SelectedHero.Name))
        {
            // IndexOf gives the hero's position, which is also its slot in m_originalNames.
            SelectedHero.Name = m_originalNames[m_activeHeroes.IndexOf(SelectedHero)];
        }
    }
    /// <summary>
    /// A name counts as valid when it has at least one character, so a name made only of spaces
    /// passes.
    /// </summary>
    bool IsValidName(string name)
    {
        return name.Length > 0;
    }

    /// <summary>
    /// Rebuilds the category rows for the selected hero and resets both list selections and scroll
    /// offsets; with no hero it returns early with an empty part list, leaving the earlier
    /// variation list and indexes untouched.
    /// </summary>
    void SetPartList()
    {
        m_partList = new List<PrettyString>();

        Character hero = SelectedHero;

        if (hero == null)
        {
            return;
        }

        FaceBlender.FaceParts faceParts = hero.Portrait.Parts;

        // Loads this hero's face description into the shared generator before GetCurrentSex and
        // GetCurrentRace are read below.
        PortraitManager.Instance.FaceGenerator.FaceDescription = faceParts;

        FaceBlender.BlendedFace face = PortraitManager.Instance.FaceGenerator;
        FaceBlender.BlendedFace.Sex sex = face.GetCurrentSex();

        m_selectedPart = -1;
        m_firstPart = 0;
        m_selectedVariation = -1;
        m_firstVariation = 0;
        m_variationList = new List<PrettyString>();

        FaceBlender.BlendedFace.Race race = face.GetCurrentRace();

        // A gender row appears only when the race has more than one sex; its label is "Species"
        // for Lizard, "Material" for Golem and "Gender" otherwise, but its Name stays "Gender" so
        // the branches in SelectPart and ChangePart still match it.
        if (race.Sexes.Count > 1)
        {
            if (race.Name == "Lizard")
            {
                m_partList.Add(new PrettyString { Name = "Gender", DisplayName = "Species" });
            }
            else if (race.Name == "Golem")
            {
                m_partList.Add(new PrettyString { Name = "Gender", DisplayName = "Material" });
            }
            else
            {
                m_partList.Add(new PrettyString { Name = "Gender", DisplayName = "Gender" });
            }
        }

        // Skin, hair and eye colour rows appear only when there is a choice to make: more than one
        // skin type, or a matching key in the face description's Colors.
        if (race.AllSkinTypes.Count > 1)
        {
            m_partList.Add(new PrettyString { Name = "SkinColor", DisplayName = "Skin Color" });
        }

        if (faceParts.Colors.ContainsKey("HairColor"))
        {
            m_partList.Add(new PrettyString { Name = "HairColor", DisplayName = "Hair Color" });
        }
        if (faceParts.Colors.ContainsKey("EyeColor"))
        {
            m_partList.Add(new PrettyString { Name = "EyeColor", DisplayName = "Eye Color" });
        }

        foreach (FaceBlender.FacePart part in faceParts.Parts)
        {
            // Bound parts are left out of the list because ChangePart copies their base part's
            // variation into them.
            if (sex.Parts[part.Name].IsBoundPart)
            {
                continue;
            }

            m_partList.Add(
                new PrettyString
                {
                    Name = part.Name,
                    DisplayName = FixPartName(part.Name)
                }
            );
        }
    }
    /// <summary>
    /// Fills m_variationList with the choices for one category and sets m_selectedVariation to the
    /// row of the hero's current value; FindIndex returns -1 when that value is not in the list, so
    /// no row is highlighted.
    /// </summary>
    void SelectPart(string partName)
    {
        Character hero = SelectedHero;

        PortraitSettings portrait = hero.Portrait;

        FaceBlender.BlendedFace face = PortraitManager.Instance.FaceGenerator;

        FaceBlender.FaceParts faceParts = portrait.Parts;

        FaceBlender.BlendedFace.Race race = face.GetCurrentRace();
        FaceBlender.BlendedFace.Sex sex = face.GetCurrentSex();

        // Gender choices are the sexes of the generator's current race.
        if (partName == "Gender")
        {
            m_variationList = new List<PrettyString>(
                race.Sexes.ConvertAll<PrettyString>(
                    delegate(FaceBlender.BlendedFace.Sex s)
                    {
                        return new PrettyString
                        {
                            Name = s.Name,
                            DisplayName = FixPartName(s.Name)
                        };
                    }
                )
            );

            m_selectedVariation = m_variationList.FindIndex(
                delegate(PrettyString p)
                {
                    return p.Name == faceParts.Sex;
                }
            );
        }
        else if (partName == "SkinColor")
        {
            m_variationList = new List<PrettyString>(
                sex.SkinTypes.ConvertAll<PrettyString>(
                    delegate(FaceBlender.BlendedFace.SkinType s)
                    {
                        return new PrettyString
                        {
                            Name = s.Name,
                            DisplayName = FixPartName(s.Name)
                        };
                    }
                )
            );

            m_selectedVariation = m_variationList.FindIndex(
                delegate(PrettyString p)
                {
                    return p.Name == faceParts.SkinType;
                }
            );
        }
        else if (partName == "HairColor")
        {
            // Hair colours are listed per skin type, so the list comes from the skin type whose
            // name matches the face description's current SkinType.
            FaceBlender.BlendedFace.SkinType skinType = sex.SkinTypes.Find(
                delegate(FaceBlender.BlendedFace.SkinType st)
                {
                    return st.Name == faceParts.SkinType;
                }
            );

            m_variationList = new List<PrettyString>(
                skinType.ColorLists["HairColor"].ConvertAll<PrettyString>(
                    delegate(string s)
                    {
                        return new PrettyString
                        {
                            Name = s,
                            DisplayName = FixPartName(s)
                        };
                    }
                )
            );

            m_selectedVariation = m_variationList.FindIndex(
                delegate(PrettyString p)
                {
                    return p.Name == faceParts.Colors[partName];
                }
            );
        }
        else if (partName == "EyeColor")
        {
            // Eye colours come from the same matching skin type's "EyeColor" list.
            FaceBlender.BlendedFace.SkinType skinType = sex.SkinTypes.Find(
                delegate(FaceBlender.BlendedFace.SkinType st)
                {
                    return st.Name == faceParts.SkinType;
                }
            );

            m_variationList = new List<PrettyString>(
                skinType.ColorLists["EyeColor"].ConvertAll<PrettyString>(
                    delegate(string s)
                    {
                        return new PrettyString
                        {
                            Name = s,
                            DisplayName = FixPartName(s)
                        };
                    }
                )
            );

            m_selectedVariation = m_variationList.FindIndex(
                delegate(PrettyString p)
                {
                    return p.Name == faceParts.Colors[partName];
                }
            );
        }
        else
        {
            // normal part
            FaceBlender.FacePart part = faceParts.Parts.Find(
                delegate(FaceBlender.FacePart p)
                {
                    return p.Name == partName;
                }
            );

            string[] variations;
            // If GetPartVariations throws, the part gets an empty variation list instead of the
            // exception leaving the GUI callback.
            try
            {
                variations = face.GetPartVariations(portrait.Parts, partName);
            }
            catch (System.Exception)
            {
                variations = new string[0];
            }

            m_variationList = new List<PrettyString>(
                System.Array.ConvertAll<string, PrettyString>(
                    variations,
                    delegate(string s)
                    {
                        // Display names go through FixVariationName, which may cut suffixes, while
                        // Name keeps the full variation string that is written back to the part.
                        return new PrettyString() { Name = s, DisplayName = FixVariationName(partName, s) };
                    }
                )
            );

            m_selectedVariation = m_variationList.FindIndex(
                delegate(PrettyString p)
                {
                    return p.Name == part.Variation;
                }
            );
        }
    }

    /// <summary>
    /// Writes the chosen variation into the hero's portrait for the given category; every branch
    /// ends by clearing the hero's PortraitTexture so the old texture is no longer used.
    /// </summary>
    void ChangePart(string partName, string variationName)
    {
        Character hero = SelectedHero;

        PortraitSettings portrait = hero.Portrait;

        FaceBlender.BlendedFace face = PortraitManager.Instance.FaceGenerator;

        FaceBlender.FaceParts faceParts = portrait.Parts;

        if (partName == "Gender")
        {
            // gender changes entire face -- most parts reset
            face.NewFace(faceParts.Race, variationName, faceParts.SkinType);

            // NewFace builds a new face from the race, the chosen sex and the current skin type,
            // and its description replaces the hero's parts; SetPartList then rebuilds the rows
            // and empties the variation list.
            hero.Portrait.Parts = face.FaceDescription;

            // refresh part list
            SetPartList();
        }
        else if (partName == "SkinColor")
        {
            // Skin type changes both the stored description and the live generator, and later hair
            // or eye colour lists are read from the new skin type.
            faceParts.SkinType = variationName;

            face.ChangeSkinType(variationName);
        }
        else if (partName == "HairColor")
        {
            faceParts.Colors[partName] = variationName;

            face.ChangeHairColor(variationName);
        }
        else if (partName == "EyeColor")
        {
            // Eye colour is stored only in the face description; no generator call is made for it.
            faceParts.Colors[partName] = variationName;
        }
        else
        {
            // The part and variation are looked up from the current list selections, not from the
            // arguments; the variation list callback passes those same selections, so the two
            // agree.
            FaceBlender.FacePart part = SelectedHero.Portrait.Parts.Parts.Find(
                delegate(FaceBlender.FacePart p)
                {
                    return p.Name == m_partList[m_selectedPart].Name;
                }
            );

            part.Variation = m_variationList[m_selectedVariation].Name;

            // if part has bound parts, set ALL bound parts to the same name
            FaceBlender.BlendedFace.Sex sex = face.GetCurrentSex();

            // Every bound part set of the current sex whose BasePart is the edited part gets the
            // same variation string, which keeps bound parts, hidden from the list, in step with
            // their base.
            foreach (FaceBlender.BlendedFace.PartSet boundPart in sex.Parts.Values)
            {
                if (boundPart.IsBoundPart && boundPart.BasePart == partName)
                {
                    FaceBlender.FacePart otherPart = faceParts.Parts.Find(
                        delegate(FaceBlender.FacePart bp)
                        {
                            return bp.Name == boundPart.Name;
                        }
                    );

                    otherPart.Variation = part.Variation;
                }
            }

        }

        SelectedHero.PortraitTexture = null;
    }

    /// <summary>
    /// For a part named in the race's HairParts, then in its SkinParts, the text from the last
    /// underscore on is cut; a part in both lists loses two suffixes, e.g. "A_B_C" becomes "A". The
    /// result then goes through FixPartName.
    /// </summary>
    string FixVariationName(string partName, string name)
    {
        FaceBlender.BlendedFace.Race race = PortraitManager.Instance.FaceGenerator.GetCurrentRace();

        if (race.HairParts.Contains(partName))
        {
            // remove skintype name (everything from the last underscore)
            int i = name.LastIndexOf("_");
            if (i != -1)
            {
                name = name.Substring(0, i);
            }
        }
        if (race.SkinParts.Contains(partName))
        {
            // remove haircolor name (everything from the last underscore)
            int i = name.LastIndexOf("_");
            if (i != -1)
            {
                name = name.Substring(0, i);
            }
        }

        return FixPartName(name);
    }

    /// <summary>
    /// Underscores are removed before camel-case spacing, so "Hair_Color" is first joined into
    /// "HairColor".
    /// </summary>
    string FixPartName(string name)
    {
        // remove underscores
        name = name.Replace("_", string.Empty);

        // space out camel-case words
        name = StringEx.CamelToSpace(name);

        return name;
    }

    /// <summary>
    /// The hero list must exist before SelectedHeroChanged builds the part list for hero 0.
    /// </summary>
    protected void Start()
    {
        // get the list of characters in the town
        UpdateCharacterList();
        SelectedHeroChanged();

        m_loadButton = GameUI.CreateButtonInfo("Import", IconTypes.Load);
    }

    /// <summary>
    /// Collects the living members of every party found in this town, then the town's non-null
    /// Heroes. The original names are saved only on the first call, so later rebuilds keep the
    /// first snapshot.
    /// </summary>
    protected virtual void UpdateCharacterList()
    {
        // get the list of characters in the town
        m_activeHeroes = new List<Creature>();
        foreach (WorldParty obj in Game.World.FindPartiesInTown(this.Town))
        {
            m_activeHeroes.AddRange(obj.Party.LivingMembers);
        }
        if (this.Town != null)
        {
            foreach (Creature member in this.Town.Heroes)
            {
                if (member != null)
                {
                    m_activeHeroes.Add(member);
                }
            }
        }

        if (m_originalNames == null)
        {
            // save off a list of the original heroes' names
            m_originalNames = new List<string>();
            foreach (Character hero in m_activeHeroes)
            {
                m_originalNames.Add(hero.Name);
            }
        }
    }

    /// <summary>
    /// Default hooks for subclasses: no hero can be selected, selecting does nothing and the cost
    /// is a new, empty TownResources.
    /// </summary>
    protected virtual bool CanSelectCharacter(Character hero)
    {
        return false;
    }
    protected virtual void CharacterSelected(Character hero)
    {
    }
    protected virtual TownResources GetCost(Character hero)
    {
        return new TownResources();
    }

    /// <summary>
    /// Checking names on tab selection reverts a name left empty before switching tabs.
    /// </summary>
    public override void TabSelected()
    {
        base.TabSelected();

        ValidateNames();
    }

    /// <summary>
    /// Pairs a lookup key with the text shown in a list row.
    /// </summary>
    private class PrettyString
    {
        public string Name;
        public string DisplayName;
    }

    void OnGUI()
    {
        GameUI.Setup();

        // title
        GUI.Box(TitleRect, string.Empty);
        GameUI.Label(TitleRect.x + TitleRect.width * 0.5f, TitleRect.y + 2, Title, TextAlignment.Center);

        // basic area
        GUI.Box(TabRegion, Description);
        
        // area to hold hero image and prev/next hero buttons
        GUI.Box(HeroArea, string.Empty);
        Character hero = SelectedHero;
        if (hero != null)
        {
            // hero image
            GameUI.DrawProfile(
                hero,
                HeroArea.x + HeroArea.width * 0.5f - GameUI.ProfileWidth * 0.5f,
                HeroArea.y + HeroArea.height * 0.5f - GameUI.ProfileHeight * 0.5f,
                GameUI.ProfileButtonMode.Normal,
                true);

            // The name is replaced from the text field every frame, so it can be empty until
            // ValidateNames runs.
            hero.Name = GameUI.TextField(HeroArea.x + HeroArea.width * 0.5f, HeroArea.yMax, hero.Name, 16, TextAlignment.Center);
            GameUI.Label(HeroArea.x + HeroArea.width * 0.5f, HeroArea.yMax + 14, " Lv " + hero.Level + " " + hero.ClassName, TextAlignment.Center);

            if (m_activeHeroes.Count > 0)
            {
                if (GameUI.Button(
                    HeroArea.x + GameUI.ButtonSpacing,
                    HeroArea.y + HeroArea.height * 0.5f - GameUI.ButtonHeight * 0.5f,
                    PrevHeroButton))
                {
                    // Adding Count before the modulo keeps the index non-negative; e.g. index 0
                    // with 3 heroes gives (0 - 1 + 3) % 3 = 2.
                    m_selectedHero = (m_selectedHero - 1 + m_activeHeroes.Count) % m_activeHeroes.Count;
                    SelectedHeroChanged();
                }
                else if (GameUI.Button(
                    HeroArea.xMax - GameUI.ButtonWidth - GameUI.ButtonSpacing,
                    HeroArea.y + HeroArea.height * 0.5f - GameUI.ButtonHeight * 0.5f,
                    NextHeroButton))
                {
                    // Wraps forward; e.g. index 2 with 3 heroes gives 0.
                    m_selectedHero = (m_selectedHero + 1) % m_activeHeroes.Count;
                    SelectedHeroChanged();
                }
            }

            // area to show part list
            GameUIEx.DrawList<PrettyString>(
                GameUIEx.ListOptions.Default,
                PartsArea,
                PartHeaders,
                delegate(HeaderColumn column, PrettyString part)
                {
                    return part.DisplayName;
                },
                null,
                m_partList,
                ref m_firstPart,
                m_selectedPart,
                null,
                delegate(int partIndex)
                {
                    // Clicking a part row records its index and refills the variation list for
                    // that category.
                    m_selectedPart = partIndex;
                    SelectPart(m_partList[partIndex].Name);
                },
                delegate(PrettyString part)
                {
                    return true;
                },
                delegate(PrettyString part)
                {
                }
            );

            // area to show variation list
            GameUIEx.DrawList<PrettyString>(
                GameUIEx.ListOptions.Default,
                VariationArea,
                VariationHeaders,
                delegate(HeaderColumn column, PrettyString part)
                {
                    return part.DisplayName;
                },
                null,
                m_variationList,
                ref m_firstVariation,
                m_selectedVariation,
                null,
                delegate(int variationIndex)
                {
                    // Only SelectPart fills the variation list, and SetPartList empties it, so a
                    // clicked variation row means a part row is selected and its name can be read
                    // here.
                    m_selectedVariation = variationIndex;
                    ChangePart(m_partList[m_selectedPart].Name, m_variationList[m_selectedVariation].Name);
                },
                delegate(PrettyString variation)
                {
                    return true;
                },
                delegate(PrettyString variation)
                {
                }
            );

            if (GameUI.Button(LoadButtonPos.x, LoadButtonPos.y, m_loadButton))
            {
                // The dialog lists .png files in a Portraits folder under the working directory;
                // the delegates capture the hero drawn in this frame.
                FileListUI dialog = UIManager.ShowDialog(FileSelectDialog) as FileListUI;
                dialog.FilePath = System.IO.Path.GetFullPath(".\\Portraits");
                dialog.FileFilter = "*.png";
                dialog.Message = "Choose image from Portraits folder";
                dialog.OnDone = delegate
                {
                    // Only the file name is stored in Custom; an empty selection leaves Custom as
                    // it was, while Cancel clears it.
                    if (string.Empty != dialog.SelectedFile)
                    {
                        hero.Portrait.Parts.Custom = System.IO.Path.GetFileName(dialog.SelectedFile);
                        hero.PortraitTexture = null;
                    }
                };
                dialog.OnCancel = delegate
                {
                    hero.Portrait.Parts.Custom = string.Empty;
                    hero.PortraitTexture = null;
                };
            }
        }
        else
        {
            // With no hero selected, empty boxes keep the layout in place.
            GUI.Box(PartsArea, string.Empty);
            GUI.Box(VariationArea, string.Empty);
        }
    }
}
