/// <summary>
/// Top-level game modes, from start and menus through world, town and adventure.
/// </summary>
public enum GameMode
{
	Start,
	MainMenu,
	World,
	Town,
	Adventure,
	Intro,
	Extro,
	Credits,
};
