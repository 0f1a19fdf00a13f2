/*
 * Defines event assets and their choices, and builds the dialog for an event. CreateEvent first
 * shows the event's dialog and then handles each subtype. Town events pick the towns their choices
 * refer to, or abort if too few exist. Monster-hunt events get a callback that spawns monsters
 * when a choice is applied. Recruit events get freshly generated heroes. Event assets are loaded
 * once from the Events resources folder and kept in a static array, and FindType looks them up by
 * asset name.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class WorldEventChoice {
    public string Text;

    [TextArea(2, 10)]
    public string Response;
    public TownResources Cost;
    public TownResources Reward;
    public WorldEventAction[] Actions;

    public int ItemQuality;

    public int Fame;
    public int Karma;
}

[System.Serializable]
public class WorldEventType : ScriptableObject {
    public WorldEventPriority Priority;
    public bool NonRandom;

    [TextArea(5, 10)]
    public string Description;

    [TextArea(5, 10)]
    public string Details;

    public UIDialog Dialog;

    /// <summary>
    /// An event qualifies only when every Conditions entry holds and no AntiConditions entry holds,
    /// which is the check Quest.ApplyActions makes.
    /// </summary>
    public WorldEventCondition[] Conditions;
    public WorldEventCondition[] AntiConditions;

    public WorldEventChoice[] Choices;

    /// <summary>
    /// Filled on the first call to WorldEventTypes and never cleared here.
    /// </summary>
    private static WorldEventType[] s_eventTypes;
    public WorldEventType() {
    }

    /// <summary>
    /// Returns the shown dialog, or null when a town event cannot find enough towns, so callers
    /// must handle null. The dialog prefab must carry a WorldEventUI, or a TownWorldEventUI or
    /// RecruitWorldEventUI for those subtypes, because the results are cast with as and used
    /// without checks.
    /// </summary>
    public static UIDialog CreateEvent(WorldEventType e) {
        WorldEventUI ui = UIManager.ShowDialog(e.Dialog) as WorldEventUI;
        ui.EventType = e;

        if (e is TownWorldEventType) {
            TownWorldEventType townEvent = e as TownWorldEventType;
            int ownedTowns = Game.World.Towns.Sum(t => t.Owned ? 1 : 0);
            int numTowns = Game.World.Towns.Count();
            if (townEvent.OnlyOwnedTowns) {
                numTowns = ownedTowns;
            }

            // The first town is the one UseMainTown refers to; when it may not be used, it is
            // taken out of the available count.
            if (!townEvent.UseMainTown) {
                --numTowns;
            }

            // Example: 4 towns with 2 owned, OnlyOwnedTowns set, UseMainTown clear and NumTowns 2
            // gives 2 - 1 = 1 available, so the dialog component is disabled and destroyed and
            // null is returned.
            if (numTowns < townEvent.NumTowns) {
                ui.dialogEnabled = false;
                Destroy(ui);
                return null;
            }

            // The number to pick is capped by the total and, for owned-only events, by the owned
            // count, so the loop below can finish.
            int townsToUse = Mathf.Min(townEvent.NumTowns, Game.World.Towns.Count());
            if (townEvent.OnlyOwnedTowns) {
                townsToUse = Mathf.Min(townsToUse, ownedTowns);
            }

            List<Town> choiceTowns = new List<Town>();
            if (townEvent.UseMainTown == true) {
                choiceTowns.Add(Game.World.Towns.First());
            }

            // Random draws repeat until enough distinct towns are found. Unowned towns are skipped
            // for owned-only events, and the first town is skipped when neither OnlyOwnedTowns nor
            // UseMainTown is set.
            while (choiceTowns.Count < townsToUse) {
                Town t = RandomEx.FromArray(Game.World.Towns);
                if (townEvent.OnlyOwnedTowns && !t.Owned) {
                    continue;
                }

                if (!choiceTowns.Contains(t)) {
                    if (Game.World.Towns.First() == t && !townEvent.OnlyOwnedTowns && !townEvent.UseMainTown) {
                        continue;
                    }

                    choiceTowns.Add(t);
                }
            }

            TownWorldEventUI townUI = ui as TownWorldEventUI;
            // TownEventChoice.Town values index into this list.
            townUI.Towns = choiceTowns;
        }

        if (e is MonsterHuntWorldEventType) {
            // The handler runs later, when a choice is applied, and it captures both the event and
            // the dialog. The choice index reads NumMonstersSpawned and TownChoices in step with
            // Choices.
            ui.OnChoiceApplied = delegate (WorldEventType wet, int choice) {
                MonsterHuntWorldEventType mwe = e as MonsterHuntWorldEventType;

                int numLeft = mwe.NumMonstersSpawned[choice];
                if (numLeft > 0) {
                    Point pos = Game.World.Towns.First().Position;
                    bool locationFound = false;
                    // A named Location wins when an object with that name exists. Otherwise the
                    // choice's town is used: -1 means the first town, and other values index the
                    // town dialog's Towns list.
                    if (mwe.Location != string.Empty) {
                        WorldObject obj = Game.World.Objects.Find(o => o.Name == mwe.Location);
                        if (obj != null) {
                            pos = obj.Position;
                            locationFound = true;
                        }
                    }

                    if (!locationFound) {
                        int townIndex = mwe.TownChoices[choice].Town;
                        if (townIndex == -1) {
                            pos = Game.World.Towns.First().Position;
                        } else {
                            pos = (ui as TownWorldEventUI).Towns[townIndex].Position;
                        }
                    }

                    List<Point> neighbours = Game.World.Terrain.Neighbours(pos);
                    List<Point> lairTiles = new List<Point>();
                    // Near a town, the candidates are every tile two steps out through neighbours
                    // of neighbours, duplicates included, minus any tile that holds an object. At
                    // a named location, a single empty tile within 4 is used, with water allowed
                    // when the monster travels on it.
                    if (!locationFound) {
                        foreach (Point p in neighbours) {
                            lairTiles.AddRange(Game.World.Terrain.Neighbours(p));
                        }

                        lairTiles.RemoveAll(by => Game.World.FindObject(by) is Town || (null != Game.World.FindObject(by)));
                    } else {
                        WorldMonsterType monType = (mwe.MonsterType as WorldMonsterType);

                        Point emptySpot = Game.World.FindEmptyTile(pos, 4, monType.WaterTravel);
                        lairTiles.Add(emptySpot);
                    }

                    // Every copy of a picked tile is removed so no two monsters share it. Spawning
                    // stops early if tiles run out, so fewer than NumMonstersSpawned monsters may
                    // appear.
                    while (lairTiles.Count() > 0 && numLeft > 0) {
                        Point lairPoint = RandomEx.FromArray(lairTiles);
                        lairTiles.RemoveAll(n => n == lairPoint);

                        --numLeft;

                        WorldObjectType wot = mwe.MonsterType;
                        MonsterWorldObject mob = new MonsterWorldObject(wot, lairPoint);
                        // Example: FameLv 4 gives (int)(5 + 1) = 6.
                        mob.Level = (int)(Game.FameLv * 1.25f + 1f);
                        Game.World.AddObject(mob);

                        Game.World.Events.Add(new NotificationWorldEvent(lairPoint, WorldNotificationType.Alert, "A monster has been sighted"));
                    }
                }
            };
        }

        if (e is RecruitWorldEventType) {
            RecruitWorldEventType re = e as RecruitWorldEventType;
            RecruitWorldEventUI rui = ui as RecruitWorldEventUI;

            rui.Heroes = new List<Character>();
            for (int i = 0; i < re.NumHeroes; ++i) {
                // Example: FameLv 2, LevelAdjustment -1 and variation 1 give a base of 2, which is
                // shifted by the random offset and then raised to at least 1.
                int level = Game.FameLv + 1 + re.LevelAdjustment;
                level += MyRandom.Range(-re.LevelAdjustmentVariation, 1 + re.LevelAdjustmentVariation);

                level = Mathf.Max(level, 1);

                Character hero = Character.CreateRandomPlayer(level, re.Classes);
                rui.Heroes.Add(hero);
            }
        }

        return ui;
    }

    public static WorldEventType[] WorldEventTypes() {
        if (s_eventTypes == null) {
            // Resources.LoadAll returns every WorldEventType asset under an Events resources
            // folder as Object, and the lambda casts each one back.
            var eventTypes = System.Array.ConvertAll(Resources.LoadAll("Events", typeof(WorldEventType)), o => (WorldEventType)o);
            s_eventTypes = eventTypes;
        }
        return s_eventTypes;
    }

    public static WorldEventType FindType(string name) {
        // Linear search by asset name; returns null when nothing matches.
        return System.Array.Find(WorldEventTypes(), q => q.name == name);
    }
}
