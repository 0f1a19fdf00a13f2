/*
 * Checks, outside the Host collection, that each resource loader the game calls returns assets
 * with the fields the code reads. It also checks by reflection that every concrete BuildingType
 * and WorldObjectType subclass has a loaded asset.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class DataTests
{
	[Fact]
	public void EveryPathTheGameLoadsReturnsItsAssetsWithTheFieldsTheCodeReads()
	{
		var wizards = WizardType.GetWizards();
		Assert.True(wizards.Length >= 2);
		Assert.All(wizards, w => Assert.False(string.IsNullOrEmpty(w.Portrait)));
		Assert.NotEmpty(DifficultyPreset.GetPresets());
		Assert.NotNull(DifficultyPreset.GetDefaultPreset().CreateDifficulty());
		Assert.All(BuildingType.GetTypes(), b => Assert.NotEmpty(b.Parts));
		Assert.All(WorldObjectType.GetTypes(), w => Assert.NotNull(w.IconNames));
		Assert.NotEmpty(WorldEventType.WorldEventTypes());
		Assert.Contains(QuestType.QuestTypes(), q => q.name == "Main Quest");
		Assert.NotEmpty(DungeonMission.DungeonMissions());
		Assert.NotEmpty(EquipmentModifier.GetModifiers());
		Assert.True(Skill.GetTraits().Length >= 2);
		// Superset means every skill is also among the traits, so GetTraits returns at least what
		// GetSkills does.
		Assert.Superset(Skill.GetTraits().ToHashSet(), Skill.GetSkills().ToHashSet());
		Assert.True(ItemGenerator.GetWeapons().Length >= 2);
		Assert.True(ItemGenerator.GetArmor().Length >= 2);
		Assert.True(ItemGenerator.GetAccessories().Length >= 2);
		Assert.True(ItemGenerator.GetElixers().Length >= 2);
		// GetAllItems must match in length the weapons, armor, accessories and items combined;
		// elixirs are not part of that sum.
		Assert.Equal(ItemGenerator.GetWeapons().Length + ItemGenerator.GetArmor().Length + ItemGenerator.GetAccessories().Length + ItemGenerator.GetItems().Length,
			ItemGenerator.GetAllItems().Length);
	}

	[Fact]
	public void EachKindOfBuildingAndWorldObjectHasAnEntry()
	{
		// For each base type, every non-abstract subclass in its assembly must match the runtime
		// type of some loaded asset, so a new kind with no asset fails here.
		foreach (var (baseType, loaded) in new[] { (typeof(BuildingType), BuildingType.GetTypes().Select(t => t.GetType())), (typeof(WorldObjectType), WorldObjectType.GetTypes().Select(t => t.GetType())) })
			foreach (Type kind in baseType.Assembly.GetTypes().Where(t => baseType.IsAssignableFrom(t) && !t.IsAbstract))
				Assert.Contains(kind, loaded);
	}
}
