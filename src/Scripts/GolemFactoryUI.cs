using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// A skill that can be learned, with the level it needs and its cost
[Serializable]
public class TrainerClassSkill
{
	/// <summary>
	/// Level is the lowest golem level at which the skill shows up in the learnable list.
	/// </summary>
	public int Level;
	public int Cost;
	public Skill Skill;
}

/// <summary>
/// Lets the player build a new golem, paying for its level, attributes, stats and skills
/// </summary>
public class GolemFactoryUI : BuildingDialogUI
{
	public CharacterClass BaseClass; // The class the golem is created from

	public Rect PortraitArea;
	public Rect OverviewArea; // Shows the name of the golem and its portrait
	public Rect UnderviewArea; // Shows the total cost under the main area
	// The area to select between categories
	public float TabX;
	public float TabY;
	// The thing to show all attributes, with the ones bought
	public HeaderColumn[] AttributeColumns;
	public Rect AttributeArea;
	// The thing to show all known stats, with what you selected in green. ie, max health, max action, etc
	public HeaderColumn[] StatsColumns;
	public Rect StatsArea;
	// The thing to show current skills
	public HeaderColumn[] SkillsColumns;
	// The thing to select the potential skills
	public HeaderColumn[] SkillSelectColumns;
	// Where the skill editor will be
	public Rect SkillsKnownArea;
	// Where the potential skills to learn will be
	public Rect SkillsSelectArea;
	// Where the description of a skill to learn will be
	public Rect SkillsTextArea;

	public int MaxAttribute = 999; // The most selected points we can put into an attribute
	public int MaxStat = 999; // The most the user could spend on any stat about their hero

	public List<TrainerClassSkill> LearnableSkills; // All the skills that can be learned, each with an associated level and cost
	private List<TrainerClassSkill> m_learnableSkills;
	private int m_firstLearnableSkill = 0;
	private int m_selectedLearnableSkill = -1; // The skill selected in the list of skills to learn, its description is shown

	public CharacterClass Class; // The current class the hero has been selected for
	public int LevelUpCost = 1000; // How much a character needs to spend per level
	public int BaseAttributeCost = 50; // How much gold each character point that an attribute title is worth
	public int BaseStatCost = 50; // How much gold each character point that a stat is worth
	public Character Character { get; set; } // The golem being built
	// Attributes
	private PlayerAttributeList m_attributes;
	public int AttributePoints; // Points assigned to attributes (For % effect)
	public int GetAttributeCost( int points )
	{
		// Each point past the first adds 0.5% to the per-point price. With cost 50, 1 point costs
		// 50 and 2 points cost floor(100.5) = 100, so the 2nd point costs 50. 3 points cost
		// floor(151.5) = 151, so the 3rd costs 51. 0 points cost 0.
		float failure_multiplier = 1f + Mathf.Max(0f, points - 1f)/200f;
		return Mathf.FloorToInt(points * BaseAttributeCost * failure_multiplier);
	}
	// Stats
	private PlayerStateList m_stats;
	public int StatPoints; // Points assigned to stats
	/// <summary>
	/// Same curve as GetAttributeCost, priced with BaseStatCost.
	/// </summary>
	public int GetStatsCost( int points )
	{
		float failure_multiplier = 1f + Mathf.Max(0f, points - 1f) / 200f;
		return Mathf.FloorToInt(points * BaseStatCost * failure_multiplier);
	}

	private GolemFactoryTabs m_currentTab; // The heading type to show the options by (skills, attributes)

	private PlayerSkillList m_playerSkillList; // The list of current skills the golem has
	private ButtonInfo m_plusButton;
	private ButtonInfo m_minusButton;

	private void Start()
	{
		// Create a new level 1 golem with all attributes at 1
		PortraitSettings settings = PortraitManager.Instance.CreateSettings("Golem");
		Character = Character.CreatePlayer(BaseClass, 1, null, settings, null);
		// Sets the first six Attribute enum values (0 to 5) to 1.
		for (int i = 0; i < 6; ++i)
			Character.BaseAttributes.SetAttribute((Attribute)i, 1);
		Character.UpdateStats();

		m_attributes = new PlayerAttributeList(Character, AttributeColumns);
		m_attributes.OnDecrementAttribute = DecrementAttribute;
		m_attributes.OnIncrementAttribute = IncrementAttribute;
		m_attributes.IconFormatter = AttributeIcons;

		m_stats = new PlayerStateList(Character, StatsColumns);
		m_stats.OnDecrementAttribute = DecrementStat;
		m_stats.OnIncrementAttribute = IncrementStat;
		m_stats.IconFormatter = AttributeStatIcons;

		m_playerSkillList = new PlayerSkillList(Character, SkillsColumns);
		// Removing a known skill can make others learnable again, so the learnable list is
		// rebuilt.
		m_playerSkillList.OnUsed = (Skill skill) => {
			Character.Skills.Remove(skill);
			m_playerSkillList.ClearSelection();
			SelectSkills();
		};
		m_playerSkillList.OnSelected = (int selected) => {
			// Picking a known skill clears the learnable selection, so only one description is
			// shown.
			m_selectedLearnableSkill = -1;
		};

		AttributePoints = 0;
		StatPoints = 0;
		// Add buttons to increase and decrease the level
		m_plusButton = GameUI.CreateButtonInfo( "Next Level " + LevelUpCost + " Gold", IconTypes.Plus );
		m_plusButton.Options = GameUI.ButtonOptions.FitIconWidth | GameUI.ButtonOptions.FitIconHeight | GameUI.ButtonOptions.Repeat;
		m_minusButton = GameUI.CreateButtonInfo("Previous Level", IconTypes.Minus);
		m_minusButton.Options = GameUI.ButtonOptions.FitIconWidth | GameUI.ButtonOptions.FitIconHeight | GameUI.ButtonOptions.Repeat;
		SelectSkills();
	}

	/// <summary>
	/// See if a skill has this particular skill as part of its skill tree
	/// </summary>
	/// <param name="skill"></param>
	/// <param name="check"></param>
	/// <returns></returns>
	public bool IsAncestor(Skill skill, Skill check)
	{
		// Walks the Previous chain upward. It is true if check appears anywhere in it, and false
		// once the chain ends at null.
		if (skill.Previous == check)
			return true;
		if (skill.Previous == null)
			return false;
		return IsAncestor(skill.Previous, check);
	}

	/// <summary>
	/// See if a skill requirement has been violated
	/// </summary>
	/// <param name="skill">The skill the player wants to check if they could learn</param>
	/// <returns>True if they can learn the skill</returns>
	public bool CanSelectSkill(Skill skill)
	{
		// A skill is selectable only if it is not already known and its Previous is known. It must
		// also not be an ancestor of a known skill, and every requirement must be known.
		if (Character.Skills.Contains(skill))
			return false;
		if (skill.Previous != null && !Character.Skills.Contains(skill.Previous))
			return false;
		foreach (Skill s in Character.Skills)
		{
			if (IsAncestor(s, skill))
				return false;
		}
		foreach (Skill req in skill.Requirements)
		{
			if (!Character.Skills.Contains(req))
				return false;
		}
		return true;
	}

	private void SelectSkills()
	{
		m_learnableSkills = LearnableSkills.Where(ls => ls.Level <= Character.Level && CanSelectSkill(ls.Skill))
												.ToList();
	}

	private void DecrementAttribute(ModifiedAttribute attr)
	{
		if (attr.Mod <= 0)
			return;

		attr.Mod--;
		AttributePoints--;
		Character.BaseAttributes.SetAttribute(attr.Attribute, attr.Base + attr.Mod);
		Character.UpdateStats();
	}

	private void IncrementAttribute(ModifiedAttribute attr)
	{
		// The price depends on AttributePoints, the total across all attributes, not this
		// attribute's Mod. Gold is only checked here. It is spent when OK is pressed.
		int cost = GetAttributeCost(AttributePoints + 1) - GetAttributeCost(AttributePoints);

		if (attr.Mod >= MaxAttribute || cost > Game.World.Resources.Gold)
			return;

		attr.Mod++;
		AttributePoints++;
		Character.BaseAttributes.SetAttribute(attr.Attribute, attr.Base + attr.Mod);
		Character.UpdateStats();
	}

	private void DecrementStat(ModifiedState attr)
	{
		if (attr.Mod <= 0)
			return;

		attr.Mod--;
		StatPoints--;
	}

	private void IncrementStat(ModifiedState attr)
	{
		int cost = GetStatsCost(StatPoints + 1) - GetStatsCost(StatPoints);
		if (attr.Mod >= MaxAttribute || cost > Game.World.Resources.Gold)
			return;
		attr.Mod++;
		StatPoints++;
	}

	/// <summary>
	/// The enabled state of each icon mirrors the checks in IncrementAttribute and
	/// DecrementAttribute. Other columns get no icon.
	/// </summary>
	private TextureAtlasEntry AttributeIcons(HeaderColumn column, ModifiedAttribute attr)
	{
		if (column.Name == "+")
		{
			int cost = GetAttributeCost(AttributePoints + 1) - GetAttributeCost(AttributePoints);
			if (attr.Mod < MaxAttribute && cost <= Game.World.Resources.Gold)
				return GameUI.FindIcon(IconTypes.Plus);

			return GameUI.FindIcon(IconTypes.PlusDisabled);
		}
		if (column.Name == "-")
		{
			if (attr.Mod > 0)
				return GameUI.FindIcon(IconTypes.Minus);
			return GameUI.FindIcon(IconTypes.MinusDisabled);
		}
		return null;
	}

	private TextureAtlasEntry AttributeStatIcons(HeaderColumn column, ModifiedState attr)
	{
		if (column.Name == "+")
		{
			int cost = GetStatsCost(StatPoints + 1) - GetStatsCost(StatPoints);
			if (attr.Mod < MaxAttribute && cost <= Game.World.Resources.Gold)
				return GameUI.FindIcon(IconTypes.Plus);

			return GameUI.FindIcon(IconTypes.PlusDisabled);
		}
		if (column.Name == "-")
		{
			if (attr.Mod > 0)
				return GameUI.FindIcon(IconTypes.Minus);
			return GameUI.FindIcon(IconTypes.MinusDisabled);
		}
		return null;
	}

	/// <summary>
	/// Uses the CharacterClass powers to set the character level, and get some skills
	/// </summary>
	/// <param name="level">The new level of the character</param>
	private void SetCharacterLevel(int level)
	{
		// The golem is rebuilt at the new level and keeps its name, base attributes, skills and
		// portrait. Every list that points at the old Character must be repointed below.
		Character newCharacter = Character.CreatePlayer(BaseClass, level, Character.Skills, Character.Portrait);
		newCharacter.Name = Character.Name;
		newCharacter.BaseAttributes = Character.BaseAttributes;
		newCharacter.UpdateStats();
		Character = newCharacter;

		m_attributes.m_player = Character;
		m_stats.m_player = Character;

		// Removals go into a copy, which then replaces SkillList.Skills. Skills whose trainer
		// level is above the new level are dropped.
		List<Skill> skills = new List<Skill>(Character.SkillList.Skills);
		foreach (Skill skill in Character.Skills)
		{
			TrainerClassSkill tcs = LearnableSkills.Find(ls => ls.Skill == skill);
			if (tcs != null && tcs.Level > level)
				skills.Remove(tcs.Skill);
		}

		Character.SkillList.Skills = skills;
		m_playerSkillList.Skills = Character.Skills;

		SelectSkills();
	}

	// Returns the cost to buy all the items the user has selected
	private int GetCost()
	{
		int skillCost = 0;
		foreach (Skill skill in Character.Skills)
		{
			TrainerClassSkill tcs = LearnableSkills.Find(ls => ls.Skill == skill);
			if (tcs != null)
				skillCost += tcs.Cost;
		}
		// Level 1 already costs LevelUpCost. With the defaults, level 3, 2 attribute points, no
		// stat points and one 200-gold skill cost 100 + 0 + 3000 + 200 = 3300.
		return GetAttributeCost(AttributePoints) + GetStatsCost(StatPoints) + Character.Level * LevelUpCost + skillCost;
	}

	private void OnGUI()
	{
		GameUI.Setup();
		GUI.Box(OverviewArea, string.Empty);
		GameUI.DrawProfile(Character, OverviewArea.x + 8, OverviewArea.y + 2);
		GameUI.CenteredLabel(OverviewArea.x + OverviewArea.width * .5f, OverviewArea.y + OverviewArea.height * .5f, Character.Name + " the Golem");

		float x = TabX;
		float w = 48;
		// The two tabs are GolemFactoryTabs values 0 and 1. Returning after a switch leaves the
		// new tab to draw on the next frame.
		for (int i = 0; i < 2; ++i)
		{
			GolemFactoryTabs tab = (GolemFactoryTabs)i;
			bool toSelect = GameUI.TextButton(new Rect(x, TabY, 48, 16f), tab.ToString(), (tab != m_currentTab));
			if (toSelect)
			{
				m_firstLearnableSkill = 0;
				m_selectedLearnableSkill = -1;
				m_currentTab = tab;
				return;
			}
			x += GameUI.ButtonSpacing + w;
		}
		if (m_currentTab == GolemFactoryTabs.Stats)
		{
			// Every row's tooltip shows the price of the next attribute point, since the price is
			// shared across attributes.
			GameUIEx.DrawListToolTip = delegate(int item) {
				return (GetAttributeCost(AttributePoints + 1) - GetAttributeCost(AttributePoints)) + " Gold";
			};
			m_attributes.Show(AttributeArea);

			m_stats.Show(StatsArea);

			// Draw the current level at the bottom of the stats box, with the buttons to change it
			Rect shifted = GUI.skin.box.border.Remove(StatsArea);
			Rect labelRect = GameUI.Label(shifted.x + 2, shifted.yMax - 16f, "Level " + Character.Level);

			bool enableMinus = Character.Level > 1;
			// Only allow levelling up if the gold covers it
			bool enablePlus = Character.Level < 50 && GetCost() + LevelUpCost <= Game.World.Resources.Gold;

			if (GameUI.Button(shifted.xMax - 14f, labelRect.yMax - 16f, m_minusButton, enableMinus))
				SetCharacterLevel(Character.Level - 1);
			if (GameUI.Button(shifted.xMax, labelRect.yMax - 16f, m_plusButton, enablePlus))
				SetCharacterLevel(Character.Level + 1);
		}
		else if (m_currentTab == GolemFactoryTabs.Skills)
		{
			m_playerSkillList.Show(SkillsKnownArea, SkillsTextArea, m_selectedLearnableSkill == -1);
			GameUIEx.DrawList<TrainerClassSkill>(GameUIEx.ListOptions.Default,
										SkillsSelectArea,
										SkillSelectColumns,
										delegate(HeaderColumn column, TrainerClassSkill skill) {
											if (column.Name == "Cost")
												return skill.Cost.ToString();
											return skill.Skill.Name;
										},
										null,
										m_learnableSkills,
										ref m_firstLearnableSkill,
										m_selectedLearnableSkill,
										null,
										delegate(int selectedSkill) {
											m_selectedLearnableSkill = selectedSkill;
											m_playerSkillList.ClearSelection();
										},
										delegate(TrainerClassSkill skill) {
											// A skill can only be taught if the whole order,
											// including this skill, stays within the gold.
											return Character.CanTeachSkill(skill.Skill) && GetCost() + skill.Cost <= Game.World.Resources.Gold;
										},
										delegate(TrainerClassSkill skill) {
											Character.TeachSkill(skill.Skill, false);
											SelectSkills();
											m_selectedLearnableSkill = Mathf.Clamp(m_selectedLearnableSkill, 0, m_learnableSkills.Count - 1);
										});
			if (m_selectedLearnableSkill != -1)
				GUI.TextArea(SkillsTextArea, m_learnableSkills[m_selectedLearnableSkill].Skill.Description);
		}

		GUI.Box(UnderviewArea, string.Empty);
		int price = GetCost();

		// Gold is only deducted when OK is pressed, using the same total shown here.
		bool enableCreate = Game.World.Resources.Gold >= price;
		if (!enableCreate)
			GUI.color = Color.red;
		GameUI.CenteredLabel(UnderviewArea.x + UnderviewArea.width * .5f, UnderviewArea.y + UnderviewArea.height * .5f, price + " G");
		GUI.color = Color.white;

		Rect toshift = UnderviewArea;
		float rightSidedY = toshift.yMax + GameUI.ButtonSpacing;
		float rightSidedX = toshift.xMax - GameUI.ButtonSpacing - GameUI.ButtonWidth;
		if (GameUI.Button(rightSidedX, rightSidedY, GameUI.OkButton, enableCreate))
		{
			Game.World.Resources.Gold -= price;
			Town firstTown = Game.World.Towns.First();
			// The golem fills the first empty hero slot of the first town, or is appended if there
			// is none.
			int index = firstTown.Heroes.IndexOf(null);
			if (index != -1)
				firstTown.Heroes[index] = Character;
			else
				firstTown.Heroes.Add(Character);
			if (OnDone != null)
				OnDone();
			// Unity defers Destroy until the end of the frame, so the achievement and the dialog
			// below still run.
			Destroy(gameObject);
			SteamStats.UnlockAchievement( SteamStats.Achievement.PromoteGolem );

			AdventureDialogUI ui = UIManager.ShowDialog(WorldUI.Instance.GeneralDialog) as AdventureDialogUI;
			ui.Title = "Golem Created";
			ui.Text = "You have ordered a new Golem to be constructred. This creature of stone, iron and magic will serve your well.\n\nYour Golem has been delivered to the town of "+Game.World.Towns[0].Name+".";
		}
		else if (GameUI.Button(rightSidedX - (GameUI.ButtonSpacing + GameUI.ButtonWidth) * 2, rightSidedY, GameUI.CancelButton))
		{
			if (OnCancel != null)
				OnCancel();
			Destroy(gameObject);
		}
	}
}
