/*
 * Event dialog that turns a dungeon quest choice into world objects and a quest. ApplyChoice maps
 * the chosen option by index to a dungeon type and a quest type. It places dungeons near owned
 * towns through CreateDungeon and then registers the finished quest with QuestManager, which
 * begins it.
 */
using UnityEngine;
using System.Linq;

public class QuestWorldEventUI : WorldEventUI {
    public QuestWorldEventUI() {
    }

    protected override void Start() {
        base.Start();
    }

    private WorldObject CreateDungeon(WorldDungeonType dungeonType, DungeonMission mission) {
        // Example: FameLv 1 gives dungeon level 3 and a search distance of 5 plus the random
        // offset from MyRandom.Range(0, 8).
        int level = Game.FameLv * 2 + 1;
        int distanceFromTown = 2 + level + MyRandom.Range(0, 8);
        var ownedTowns = from t in Game.World.Towns
                         where t.Owned
                         select t;
        // Needs at least one owned town to pick from.
        Point questTownPosition = RandomEx.FromArray(ownedTowns).Position;
        Point questDungeonPosition = Game.World.FindEmptyTile(questTownPosition, distanceFromTown);

        DungeonWorldObject dungeon = (DungeonWorldObject)Game.World.AddObject(WorldObject.CreateObject(dungeonType, questDungeonPosition));
        dungeon.Level = level;
        dungeon.Mission = mission;
        dungeon.DestroyOnExit = true;

        return dungeon;
    }

    protected override void ApplyChoice(WorldEventChoice choice) {
        base.ApplyChoice(choice);
        // Choices, DungeonTypes and QuestChoices are parallel arrays, so they must share order and
        // length.
        int choiceIndex = System.Array.IndexOf(EventType.Choices, choice);

        DungeonQuestEventType dungeonEvent = EventType as DungeonQuestEventType;

        WorldDungeonType dungeonChoice = dungeonEvent.DungeonTypes[choiceIndex];
        QuestType questChoice = dungeonEvent.QuestChoices[choiceIndex];

        if (null != dungeonChoice) {
            WorldObject dungeon = CreateDungeon(dungeonChoice, dungeonEvent.Mission);
            if (questChoice != null) {
                Quest newQuest = QuestType.CreateQuest(questChoice, dungeon.Position, dungeon.Position);
                if (newQuest is MultiPhaseQuest) {
                    MultiPhaseQuest multiPhase = newQuest as MultiPhaseQuest;

                    // Phase 0 keeps the first dungeon. Each later phase gets a new dungeon of its
                    // own and is rebuilt to start and end there.
                    for (int i = 1; i < multiPhase.Phases.Count; ++i) {
                        dungeon = CreateDungeon(dungeonChoice, dungeonEvent.Mission);
                        multiPhase.Phases[i] = QuestType.CreateQuest(multiPhase.Phases[i].Type, dungeon.Position, dungeon.Position);
                    }
                }

                QuestManager.CreateQuest(newQuest);
            }
        } else if (questChoice != null) {
            Quest newQuest = QuestType.CreateQuest(questChoice, Game.World.Towns.First().Position, Game.World.Towns.First().Position);
            MultiStageQuest treasureQuest = newQuest as MultiStageQuest;

            // Only multi-stage quests whose description contains Treasure are chained. Starting
            // from the first town, each stage runs from the previous stage's end to an empty tile
            // (FameLv + 1) * 2 + 5 away, for example 7 at FameLv 0.
            if (treasureQuest != null && newQuest.Description.Contains("Treasure")) {
                Point cur = Game.World.Towns.First().Position;
                for (int i = 0; i < treasureQuest.Stages.Count; ++i) {
                    Point next = Game.World.FindEmptyTile(cur, (Game.FameLv + 1) * 2 + 5);

                    treasureQuest.Stages[i] = QuestType.CreateQuest(treasureQuest.Stages[i].Type, cur, next);
                    cur = next;
                }
            }

            QuestManager.CreateQuest(newQuest);
        }
    }
}
