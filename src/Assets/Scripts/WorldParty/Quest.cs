/*
 * Quest state and behaviour, built from QuestType assets and driven by QuestManager. QuestManager
 * begins each new quest, forwards party moves, finished missions and turn ends to every quest, and
 * drops the quests flagged Completed. WorldQuest completes at its Start or End point depending on
 * its goal, and TimedWorldQuest fails when its turns run out. MultiStageQuest runs child quests
 * one after another, while MultiPhaseQuest runs them all at once. On completion, the objects at
 * Start and End are told, and the type's actions and follow-up event run. XML saving writes fields
 * in a fixed order that ReadXml reads back, with subclasses appending theirs after the base
 * fields.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Quest : IXmlSerializable {
    public QuestType Type;
    public bool Completed;

    public Point Start;
    public Point End;

    public string Description;
    public string Info;

    public Quest() {
    }

    public Quest(QuestType type, Point start, Point end) {
        Type = type;
        Completed = false;
        Start = start;
        End = end;

        // Start and End must be set before FixString runs, because it looks up the objects at
        // those points.
        Description = FixString(Type.Description);
        Info = FixString(Type.Info);
    }

    public virtual void Begin() {
    }

    public virtual void NextTurn() {
    }

    /// <summary>
    /// A base quest never completes from a mission; it only reports its flag.
    /// </summary>
    public virtual bool CompleteMission(Point worldPoint) {
        return Completed;
    }

    public virtual void PartyMoved(WorldParty wp, Point worldPoint) {
    }

    /// <summary>
    /// The End object is skipped when it is the same object as the Start one, so it is told only
    /// once. Actions run after the owners have been notified.
    /// </summary>
    protected void SignalOwnersComplete() {
        WorldObject owner = Game.World.FindObject(Start);
        if (owner != null) {
            owner.QuestComplete(this);
        }

        WorldObject dest = Game.World.FindObject(End);
        if (dest != null) {
            if (owner != dest) {
                dest.QuestComplete(this);
            }
        }

        ApplyActions();
    }

    protected void ApplyActions() {
        Debug.Log(Type.Actions);
        Debug.Log(Type);
        if (Type.Actions != null) {
            foreach (WorldEventAction action in Type.Actions) {
                action.Apply();
            }
        }

        // With ApplyEventConditions set, the follow-up event fires only if no anti-condition holds
        // and every condition does. A null result from CreateEvent is ignored.
        if (null != Type.WorldEvent) {
            bool ok = true;
            if (Type.ApplyEventConditions) {
                ok = Type.WorldEvent.AntiConditions.All(c => !c.Evaluate()) && Type.WorldEvent.Conditions.All(c => c.Evaluate());
            }

            if (ok) {
                 WorldEventType.CreateEvent(Type.WorldEvent);
            }
        }
    }

    /// <summary>
    /// Unlike SignalOwnersComplete, this notifies the End object even when it is also the Start
    /// object.
    /// </summary>
    protected void SignalOwnersBegun() {
        WorldObject owner = Game.World.FindObject(Start);
        if (owner != null) {
            owner.QuestBegun(this);
        }

        owner = Game.World.FindObject(End);
        if (owner != null) {
            owner.QuestBegun(this);
        }
    }

    public virtual string FixString(string template) {
        WorldObject owner = Game.World.FindObject(Start);
        WorldObject dest = Game.World.FindObject(End);

        // {Town} prefers a Town at End, then a Town at Start, then a QuestWorldObject at End or
        // Start. {Dungeon} uses a dungeon at End, then one at Start. A placeholder with no
        // matching object stays in the text.
        WorldObject tempObj1 = dest as Town ?? owner as Town;
        if (tempObj1 == null) {
            tempObj1 = dest as QuestWorldObject ?? owner as QuestWorldObject;
        }

        WorldObject tempObj = dest as DungeonWorldObject ?? owner as DungeonWorldObject;
        if (tempObj != null) {
            template = template.Replace("{Dungeon}", (tempObj as DungeonWorldObject).Name);
        }

        if (tempObj1 != null) {
            template = template.Replace("{Town}", tempObj1.Name);
        }

        return template;
    }

    public XmlSchema GetSchema() {
        return null;
    }

    /// <summary>
    /// Reads fields in the same order WriteXml writes them. Type is restored by asset name through
    /// QuestType.FindType, so the saved name must still match a quest asset.
    /// </summary>
    public virtual void ReadXml(XmlReader reader) {
        reader.MoveToContent();
        reader.ReadStartElement();

        if (!reader.IsEmptyElement) {
            string name = reader.Read<string>();
            Type = QuestType.FindType(name);
            Completed = reader.Read<bool>();
            Start = reader.Read<Point>();
            End = reader.Read<Point>();
            Description = reader.Read<string>();
            Info = reader.Read<string>();
        }
    }

    // Unity's XmlSerializer read the end tag that ReadXml (and the overrides after it) leave
    void IXmlSerializable.ReadXml(XmlReader reader) {
        ReadXml(reader);
        reader.ReadEndElement();
    }

    public virtual void WriteXml(XmlWriter writer) {
        // Only the type's asset name is stored.
        writer.Write(Type.name);
        writer.Write(Completed);
        writer.Write(Start);
        writer.Write(End);
        writer.Write(Description);
        writer.Write(Info);
    }
}

[Serializable]
public class WorldQuest : Quest {
    public WorldQuest()
        : base() {
    }

    public WorldQuest(QuestType type, Point start, Point end)
        : base(type, start, end) {
    }

    public override void Begin() {
        base.Begin();
        SignalOwnersBegun();
        // Unless the location is hidden, a marker is placed at End for Go goals and at Start for
        // Return goals.
        if (Type.HideLocation == false) {
            switch (Type.Goal) {
            case QuestGoal.GoAndDo:
            case QuestGoal.GoTo:
                Game.World.Events.Add(new NotificationWorldEvent(End, WorldNotificationType.Info));
                break;

            case QuestGoal.ReturnAndDo:
            case QuestGoal.ReturnTo:
                Game.World.Events.Add(new NotificationWorldEvent(Start, WorldNotificationType.Reward));
                break;
            }
        }
    }

    public override void PartyMoved(WorldParty wp, Point point) {
        // Only GoTo and ReturnTo complete by arriving; the Do goals wait for CompleteMission.
        if (Type.Goal != QuestGoal.GoTo && Type.Goal != QuestGoal.ReturnTo) {
            return;
        }

        switch (Type.Goal) {
        case QuestGoal.GoTo:
            if (point != End) {
                return;
            }

            break;

        case QuestGoal.ReturnTo:
            if (point != Start) {
                return;
            }

            break;
        }

        // Clears every world event at the arrival point, including the marker added in Begin.
        Game.World.Events.RemoveAll(e => e.Position == point);

        Completed = true;
        SignalOwnersComplete();
    }

    /// <summary>
    /// GoAndDo and GoTo complete at End, ReturnAndDo and ReturnTo complete at Start, and None never
    /// completes here. The method returns the current flag.
    /// </summary>
    public override bool CompleteMission(Point point) {
        switch (Type.Goal) {
        case QuestGoal.GoAndDo:
        case QuestGoal.GoTo:
            if (point != End) {
                return Completed;
            }

            break;

        case QuestGoal.ReturnAndDo:
        case QuestGoal.ReturnTo:
            if (point != Start) {
                return Completed;
            }

            break;

        case QuestGoal.None:
            return Completed;
        }

        Game.World.Events.RemoveAll(e => e.Position == point);

        Completed = true;
        SignalOwnersComplete();

        return Completed;
    }
}

[Serializable]
public class TimedWorldQuest : WorldQuest {
    public int TimeLimit;

    public TimedWorldQuest() {
    }

    public TimedWorldQuest(QuestType type, Point start, Point end, int limit)
        : base(type, start, end) {
        // The base constructor already ran FixString while TimeLimit was still 0, which wrote 0
        // for {TimeLimit}. Both texts are therefore rebuilt from the type's templates now that the
        // limit is set.
        TimeLimit = limit;

        Description = FixString(Type.Description);
        Info = FixString(Type.Info);
    }

    public override void NextTurn() {
        base.NextTurn();
        // Example: a limit of 3 fails on the third NextTurn. Failure also sets Completed, so
        // QuestManager drops the quest, but no completion signal or actions run.
        TimeLimit--;

        if (TimeLimit == 0) {
            MessageLog.AddMessage("Failed Quest: " + Description, Color.red);

            WorldObject owner = Game.World.FindObject(Start);
            if (owner != null) {
                owner.QuestFailed(this);
            }

            owner = Game.World.FindObject(End);
            if (owner != null) {
                owner.QuestFailed(this);
            }

            Completed = true;
        }
    }

    public override string FixString(string template) {
        template = base.FixString(template);

        template = template.Replace("{TimeLimit}", TimeLimit.ToString());

        return template;
    }

    public override void ReadXml(XmlReader reader) {
        base.ReadXml(reader);

        // Read after the base fields, matching WriteXml.
        TimeLimit = reader.Read<int>();
    }

    public override void WriteXml(XmlWriter writer) {
        base.WriteXml(writer);

        writer.Write(TimeLimit);
    }
}

public class MultiStageQuest : Quest {
    public int CurrentStage;
    public List<Quest> Stages;

    public MultiStageQuest()
        : base() {
    }

    public MultiStageQuest(MultiStageQuestType type, Point start, Point end)
        : base(type, start, end) {
        Stages = new List<Quest>();
        // Every stage starts with the parent's start and end points; callers may replace stages
        // afterwards, as the treasure chain in QuestWorldEventUI does.
        foreach (QuestType baseType in type.Stages) {
            Quest stage = QuestType.CreateQuest(baseType, start, end);
            Stages.Add(stage);
        }
    }

    /// <summary>
    /// Only the first stage begins here; later stages begin as NextStage reaches them.
    /// </summary>
    public override void Begin() {
        CurrentStage = 0;
        Stages[0].Begin();

        SignalOwnersBegun();
    }

    public override void NextTurn() {
        base.NextTurn();
        // Turns reach only the current stage.
        Stages[CurrentStage].NextTurn();
    }

    /// <summary>
    /// Moving past the last stage completes the whole quest and signals its owners.
    /// </summary>
    private void NextStage() {
        ++CurrentStage;
        if (CurrentStage < Stages.Count) {
            Stages[CurrentStage].Begin();
        } else {
            Completed = true;
            SignalOwnersComplete();
        }
    }

    /// <summary>
    /// A completed stage normally advances the quest. A timed stage whose limit has run out instead
    /// marks the whole quest Completed without signalling owners, so QuestManager removes it as a
    /// failure.
    /// </summary>
    public override void PartyMoved(WorldParty wp, Point worldPoint) {
        Stages[CurrentStage].PartyMoved(wp, worldPoint);
        if (Stages[CurrentStage].Completed) {
            TimedWorldQuest timed = Stages[CurrentStage] as TimedWorldQuest;
            if (timed != null && timed.TimeLimit <= 0) {
                Completed = true;
            } else {
                NextStage();
            }
        }
    }

    public override bool CompleteMission(Point point) {
        if (Stages[CurrentStage].CompleteMission(point)) {
            NextStage();
        }

        return Completed;
    }

    public override void ReadXml(XmlReader reader) {
        base.ReadXml(reader);

        // CurrentStage, then the wrapped stage list, follow the base fields, mirroring WriteXml.
        CurrentStage = reader.Read<int>();

        SaveData.QuestList questList = reader.Read<SaveData.QuestList>();
        Stages = questList.Quests;
    }

    public override void WriteXml(XmlWriter writer) {
        base.WriteXml(writer);

        writer.Write(CurrentStage);

        SaveData.QuestList questList = new SaveData.QuestList();
        questList.Quests = Stages;
        writer.Write(questList);
    }
}

public class MultiPhaseQuest : Quest {
    public List<Quest> Phases;

    public MultiPhaseQuest()
        : base() {
    }

    public MultiPhaseQuest(MultiPhaseQuestType type, Point start, Point end)
        : base(type, start, end) {
        Phases = new List<Quest>();
        foreach (QuestType baseType in type.Phases) {
            Quest phase = QuestType.CreateQuest(baseType, start, end);
            Phases.Add(phase);
        }
    }

    /// <summary>
    /// All phases begin together.
    /// </summary>
    public override void Begin() {
        SignalOwnersBegun();
        foreach (Quest q in Phases) {
            q.Begin();
        }
    }

    public override void PartyMoved(WorldParty wp, Point worldPoint) {
        foreach (Quest q in Phases) {
            q.PartyMoved(wp, worldPoint);
        }

        CheckComplete();
    }

    /// <summary>
    /// With CompleteAny, one finished phase is enough; otherwise every phase must finish. For
    /// example, 1 of 3 done completes the quest only under CompleteAny.
    /// </summary>
    private void CheckComplete() {
        int numCompleted = 0;
        foreach (Quest q in Phases) {
            if (q.Completed) {
                ++numCompleted;
            }
        }

        if ((Type as MultiPhaseQuestType).CompleteAny) {
            Completed = numCompleted > 0;
        } else {
            Completed = numCompleted == Phases.Count;
        }

        if (Completed) {
            SignalOwnersComplete();
        }
    }

    /// <summary>
    /// Only unfinished phases receive the mission, so a finished phase is not completed again.
    /// </summary>
    public override bool CompleteMission(Point point) {
        foreach (Quest q in Phases) {
            if (q.Completed == false) {
                q.CompleteMission(point);
            }
        }

        CheckComplete();

        return Completed;
    }

    public override void ReadXml(XmlReader reader) {
        base.ReadXml(reader);

        SaveData.QuestList questList = reader.Read<SaveData.QuestList>();
        Phases = questList.Quests;
        // Saves with a loading version of 11 or lower store tutorial state after the phase list,
        // so it is read here to keep the reader aligned.
        if (SaveLoadXml.CurrentLoadingVersion <= 11) {
            TutorialManager.Instance.Load(reader);
        }
    }

    public override void WriteXml(XmlWriter writer) {
        base.WriteXml(writer);

        SaveData.QuestList questList = new SaveData.QuestList();
        questList.Quests = Phases;
        writer.Write(questList);
    }
}

[Serializable]
public class QuestManager {
    /// <summary>
    /// Set by CreateQuestManager, which must run before any of the static methods below.
    /// </summary>
    public static QuestManager Instance;
    public List<Quest> Quests;

    public QuestManager() {
        Quests = new List<Quest>();
    }

    public static void CreateQuestManager() {
        Instance = new QuestManager();
    }

    /// <summary>
    /// The quest is listed before Begin runs.
    /// </summary>
    public static void CreateQuest(Quest quest) {
        Instance.Quests.Add(quest);
        quest.Begin();
    }

    public static void MissionComplete(Point point) {
        Instance.CompleteMission(point);
    }

    public static void PartyMoved(WorldParty wp, Point point) {
        foreach (Quest q in Instance.Quests) {
            q.PartyMoved(wp, point);
        }

        // Completed quests, including timed ones that failed, are removed after the loop rather
        // than during it, since a List cannot change inside foreach.
        Instance.Quests.RemoveAll(q => q.Completed);
    }

    public static void NextTurn() {
        foreach (Quest q in Instance.Quests) {
            q.NextTurn();
        }

        Instance.Quests.RemoveAll(q => q.Completed);
    }

    private void CompleteMission(Point point) {
        foreach (Quest q in Quests) {
            q.CompleteMission(point);
        }

        Quests.RemoveAll(q => q.Completed);
    }
}
