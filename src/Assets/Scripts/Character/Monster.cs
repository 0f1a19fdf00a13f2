using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// Monster is a creature made from a MonsterClass: its stats, resistances, attributes, attack and
/// behaviour come from the class, and it grows with the levels the dungeon gives it.
/// </summary>
public class Monster : Creature
{
    [XmlIgnore]
    public MonsterClass MonsterClass
    {
        // Evaluates to null when Class is not a MonsterClass, so MonsterClassName throws until a
        // monster class has been set.
        get { return Class as MonsterClass; }
    }

    /// <summary>
    /// Monster classes are kept apart from the hero classes (ClassManager.Monsters), so the class
    /// is saved and looked up again under its own name.
    /// </summary>
    public string MonsterClassName
    {
        get { return MonsterClass.name; }
        // An unknown name leaves Class null, because Find returns null when nothing matches. Null
        // entries in the list are skipped.
        set { Class = ClassManager.Instance.Monsters.Find(mc => null != mc && mc.name == value); }
    }

    // Required for Serialization
    public Monster() { }

    protected Monster(MonsterClass monsterClass)
        : base(monsterClass)
    {
    }

    /// <summary>
    /// Creates a level 0 monster of the given class; callers level it up with Class.LevelUp.
    /// </summary>
    public static Monster CreateMonster(MonsterClass monsterClass)
    {
        // Starts at level 0. UpdateStats runs before Heal, so Heal sees the stats derived from the
        // freshly set bases.
        Monster monster = new Monster(monsterClass);
        monster.Name = monsterClass.Name;
        monster.BaseStats = monsterClass.BaseState.Clone();
        monster.BaseResistances = monsterClass.BaseResistances.Clone();
        monster.BaseAttributes = monsterClass.BaseAttributes.Clone();
        monster.Level = 0;

        monster.UpdateStats();
        monster.Heal();
        return monster;
    }

    public override void ReadXml(XmlReader reader)
    {
        reader.MoveToContent();

        // An empty element only has its start tag consumed, so the reader moves past it and every
        // field keeps its default.
        if (!reader.IsEmptyElement)
        {
            reader.ReadStartElement();
            Serialize.ReadObjectInternals(reader, typeof(Creature), this);
            Serialize.ReadObjectDerived(reader, typeof(Creature), typeof(Monster), this);
        }
        else
        {
            reader.ReadStartElement();
        }
    }

    public override void WriteXml(XmlWriter writer)
    {
        // Creature's fields are written first and the Monster-only fields after them, matching the
        // order ReadXml reads them back.
        base.WriteXml(writer);

        Serialize.WriteObjectDerived(writer, typeof(Monster), this);
    }
}
