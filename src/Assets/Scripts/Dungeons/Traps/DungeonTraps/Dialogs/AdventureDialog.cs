/*
 * Interactive dialog base holding a title, text and options. A chosen option is passed to OnDone,
 * then the dialog deactivates and destroys its own object.
 */
using UnityEngine;


public class AdventureDialog : InteractiveObject
{
	public string Title;

	public string Text;

    public string[] Options;

    public delegate void DoneCallback(string selection);
	
	public DoneCallback OnDone;
	
	// Use this for initialization
	protected new void Start ()
	{
        base.Start();
		enabled = true;
	}

    protected virtual void Choice(string choice)
    {
        if (OnDone != null)
		{
            OnDone(choice);
		}
		
        Active = false;
        Destroy(gameObject);
    }
}
