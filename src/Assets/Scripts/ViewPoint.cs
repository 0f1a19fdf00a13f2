using UnityEngine;

// A spot of the world map that WorldUI scrolls the view to, with a message logged on the way
public class ViewPoint
{
	public Vector2 Position;
	public string Message;
}
