// Stand-in for Unity's IMGUI events (UnityEngine.Event, EventType): the event of the OnGUI pass being run.
namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6,
        Repaint = 7, Layout = 8, Ignore = 11, Used = 12
    }

    public sealed class Event
    {
        static Event s_current = new Event { type = EventType.Ignore };

        public EventType type;
        public int button;
        public KeyCode keyCode;
        public char character;
        internal Vector2 screenMouse;   // GUI screen coordinates, top-left origin

        // The current event; outside the OnGUI passes an event of type Ignore.
        public static Event current
        {
            get { return s_current; }
            set { s_current = value ?? new Event { type = EventType.Ignore }; }
        }

        // The mouse in the coordinates of the current group, after the inverse of GUI.matrix.
        public Vector2 mousePosition { get { return GUI.ToLocal(screenMouse); } }

        public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }

        // As in Unity, Repaint and Layout events cannot be used.
        public void Use()
        {
            if (type != EventType.Repaint && type != EventType.Layout) type = EventType.Used;
        }

        // No events are queued beyond the frame's own passes.
        public static bool PopEvent(Event outEvent) { return false; }
    }
}
