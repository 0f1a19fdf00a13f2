/// <summary>
/// Shared base of Clutter and Door; adds nothing to SerializableDungeonComponent.
/// </summary>
public class ClickableObject : SerializableDungeonComponent
{
}
