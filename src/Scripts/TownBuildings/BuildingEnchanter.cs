/*
 * Every 12 turns, adds freshly enchanted stock to stores in each owned town. A weaponsmith and an
 * armorsmith each get a random item at their own level. A level 2+ alchemist gets an elixir when
 * this enchanter is also level 2+. This enchanter's own inventory always gets an accessory. The
 * same splitting loop spreads Level + 1 enchantment points over several EnchantItem calls.
 */
using UnityEngine;
using System;

public class BuildingEnchanter : BuildingStore
{
    public BuildingEnchanter()
    {
    }

    public BuildingEnchanter( Town town, StoreBuildingType type )
        : base( town, type )
    {
    }

    public override void UpdateTurn()
    {
        base.UpdateTurn();

        // Adding ConstructionDay staggers the trigger per building; e.g. with ConstructionDay 5 it
        // fires on turns 7, 19, 31.
        if ( ((ConstructionDay + Game.World.Turn) % 12) == 0 )
        {
            // If a weaponsmith is available, create an enchanted weapon and sell it there

            bool foundSmith = false;

            foreach (var town in Game.World.Towns)
            {
                if (!town.Owned)
                    continue;

                // Matches by type asset name; the cast to BuildingStore below requires the found
                // building to be a store.
                var weaponsmith = town.Buildings.Find((b) => { return b != null && b.Type.Name == "Weaponsmith"; });

                if (weaponsmith != null)
                {
                    foundSmith = true;

                    Item item = ItemGenerator.GenerateRandomWeapon(weaponsmith.Level, 0);

                    // Each pass spends enchanted + 1 points and enchants with that value, so the
                    // loop always ends; e.g. Level 2 gives 3 points, which could go as a pass of 0
                    // (2 left) then a pass of 1 (none left).
                    int enchantments = Level + 1;

                    while (enchantments > 0)
                    {
                        int enchanted = MyRandom.Range(0, enchantments);
                        enchantments -= enchanted + 1;

                        ItemGenerator.EnchantItem(item, enchanted, enchanted);
                    }

                    ((BuildingStore)weaponsmith).Inventory.Add(item);
                }

                var armorsmith = town.Buildings.Find((b) => { return b != null && b.Type.Name == "Armorsmith"; });

                if (armorsmith != null)
                {
                    foundSmith = true;

                    Item item = ItemGenerator.GenerateRandomArmor(armorsmith.Level, 0);

                    int enchantments = Level + 1;
                    
                    while (enchantments > 0)
                    {
                        int enchanted = MyRandom.Range(0, enchantments);
                        enchantments -= enchanted + 1;

                        ItemGenerator.EnchantItem(item, enchanted, enchanted);
                    }

                    ((BuildingStore)armorsmith).Inventory.Add(item);
                }

                var alchemist = town.Buildings.Find((b) => { return b != null && b.Type.Name == "Alchemist"; });

                // Elixirs need both this enchanter and the alchemist at level 2 or higher.
                if ( (alchemist != null) && (alchemist.Level >= 2) && (Level >= 2) )
                {
                    foundSmith = true;

                    var item = RandomEx.FromArray(ItemGenerator.GetElixers());
                    ((BuildingStore)alchemist).Inventory.Add(item);
                }

                // Set for every owned town, so the message below appears whenever at least one
                // town is owned.
                foundSmith = true;

                // Create an accessory
                Item accessory = ItemGenerator.GenerateRandomAccessory(Level, 0);

                int enchantmentsAcc = Level + 1;

                while (enchantmentsAcc > 0)
                {
                    int enchanted = MyRandom.Range(0, enchantmentsAcc);
                    enchantmentsAcc -= enchanted + 1;

                    ItemGenerator.EnchantItem(accessory, enchanted, enchanted);
                }

                // The accessory uses the enchanter's own Level and goes into its own Inventory,
                // one per owned town.
                Inventory.Add(accessory);
            }

            if (foundSmith)
                MessageLog.AddMessage("New items are available");
        }
    }
}
