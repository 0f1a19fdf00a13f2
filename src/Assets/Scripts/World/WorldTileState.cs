public enum WorldTileState
{
	Hidden,
	Shrouded,
	Visible
}
