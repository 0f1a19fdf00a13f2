// Stand-in for the Unity player's input and OnGUI dispatch: the host queues input, the player loop runs the OnGUI passes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // One element drawn in the last Repaint pass: kind (Label, Box, Button, Toggle, TextField, TextArea,
    // HorizontalSlider, HorizontalScrollbar, Texture), rect in screen coordinates (top-left origin), text or image name.
    public class GUIElementRecord
    {
        public string Kind;
        public Rect Rect;
        public string Text;
        public Rect TexCoords;
    }

    public static class GUIFrame
    {
        enum InputKind { Click, Key, Char, Move, Scroll }

        sealed class Pending
        {
            public InputKind kind;
            public float x, y;
            public int button;
            public KeyCode key;
            public char ch;
        }

        static readonly List<Pending> s_queue = new List<Pending>();
        static readonly List<Event> s_events = new List<Event>();
        static readonly Dictionary<Action, int> s_depths = new Dictionary<Action, int>();
        static List<GUIElementRecord> s_last = new List<GUIElementRecord>();

        internal static List<GUIElementRecord> s_records;     // non-null only during the Repaint pass
        internal static Vector2 s_mouse;                         // GUI screen coordinates, top-left origin
        internal static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
        internal static readonly HashSet<int> s_buttons = new HashSet<int>();
        internal static float s_scroll;

        // The elements recorded in the last Repaint pass, in draw order.
        public static IReadOnlyList<GUIElementRecord> LastFrame { get { return s_last; } }

        // Queues a click (MouseDown then MouseUp) at GUI coordinates (top-left origin) for the next frame; the mouse stays there.
        public static void Click(float x, float y, int button = 0)
        {
            s_queue.Add(new Pending { kind = InputKind.Click, x = x, y = y, button = button });
        }

        // Queues a key press (a KeyDown event; the key held for that frame).
        public static void PressKey(KeyCode key)
        {
            s_queue.Add(new Pending { kind = InputKind.Key, key = key });
        }

        // Queues typed characters, one KeyDown event each, for the focused text field; '\b' deletes, '\n' is Return.
        public static void Type(string text)
        {
            foreach (char c in text ?? "")
                s_queue.Add(new Pending { kind = InputKind.Char, ch = c });
        }

        // Queues a move of the mouse to GUI coordinates (top-left origin) without clicking.
        public static void SetMouse(float x, float y)
        {
            s_queue.Add(new Pending { kind = InputKind.Move, x = x, y = y });
        }

        // Queues mouse wheel scrolling: Input.GetAxis("Mouse ScrollWheel") for the next frame.
        public static void Scroll(float delta)
        {
            s_queue.Add(new Pending { kind = InputKind.Scroll, x = delta });
        }

        // Start of a frame, before Update: takes the queued input as this frame's input and events.
        public static void BeginFrame()
        {
            ClearFrame();
            foreach (Pending p in s_queue)
            {
                switch (p.kind)
                {
                    case InputKind.Move:
                        s_mouse = new Vector2(p.x, p.y);
                        break;
                    case InputKind.Scroll:
                        s_scroll += p.x;
                        break;
                    case InputKind.Click:
                        s_mouse = new Vector2(p.x, p.y);
                        s_buttons.Add(p.button);
                        s_events.Add(new Event { type = EventType.MouseDown, button = p.button, screenMouse = s_mouse });
                        s_events.Add(new Event { type = EventType.MouseUp, button = p.button, screenMouse = s_mouse });
                        break;
                    case InputKind.Key:
                        char c = CharOf(p.key);
                        s_keys.Add(p.key);
                        s_events.Add(new Event { type = EventType.KeyDown, keyCode = p.key, character = c, screenMouse = s_mouse });
                        break;
                    case InputKind.Char:
                        KeyCode key = p.ch == '\b' ? KeyCode.Backspace : p.ch == '\n' ? KeyCode.Return : KeyCode.None;
                        s_events.Add(new Event { type = EventType.KeyDown, keyCode = key, character = p.ch == '\b' ? '\0' : p.ch, screenMouse = s_mouse });
                        break;
                }
            }
            s_queue.Clear();
        }

        // Once a frame after LateUpdate: runs every OnGUI callback once for each event of the frame, then one Repaint pass
        // (the recorded one). Callbacks run by GUI.depth as last set: Repaint from the highest depth (back) to the lowest
        // (front), input events front to back. GUI state is reset before each callback; exceptions are logged.
        public static void RunOnGUI(IReadOnlyList<Action> onGUICallbacks)
        {
            int n = onGUICallbacks != null ? onGUICallbacks.Count : 0;
            int[] depths = new int[n];
            for (int i = 0; i < n; i++)
            {
                int d;
                if (onGUICallbacks[i] != null && s_depths.TryGetValue(onGUICallbacks[i], out d)) depths[i] = d;
            }
            int[] order = Enumerable.Range(0, n).OrderByDescending(i => depths[i]).ToArray();

            Vector2 mouse = s_mouse;
            List<Event> passes = new List<Event>(s_events);
            passes.Add(new Event { type = EventType.Repaint, screenMouse = mouse });
            foreach (Event e in passes)
            {
                bool repaint = e.type == EventType.Repaint;
                s_records = repaint ? new List<GUIElementRecord>() : null;
                s_mouse = e.screenMouse;
                for (int k = 0; k < n; k++)
                {
                    int i = repaint ? order[k] : order[n - 1 - k];
                    Action callback = onGUICallbacks[i];
                    if (callback == null) continue;
                    Event.current = e;
                    GUI.ResetForCallback(i, depths[i]);
                    try { callback(); }
                    catch (Exception ex) { Debug.LogException(ex); }
                    depths[i] = GUI.depth;
                }
                if (repaint) s_last = s_records;
            }
            s_records = null;
            s_mouse = mouse;
            Event.current = null;
            GUI.ResetForCallback(0, 0);

            s_depths.Clear();
            for (int i = 0; i < n; i++)
                if (onGUICallbacks[i] != null) s_depths[onGUICallbacks[i]] = depths[i];
        }

        // End of a frame: clears the frame's input (the mouse stays where it is).
        public static void EndFrame()
        {
            ClearFrame();
        }

        static void ClearFrame()
        {
            s_events.Clear();
            s_keys.Clear();
            s_buttons.Clear();
            s_scroll = 0f;
        }

        // The character a key types: letters (lower case), digits, space, Return.
        static char CharOf(KeyCode key)
        {
            if (key >= KeyCode.A && key <= KeyCode.Z) return (char)('a' + (key - KeyCode.A));
            if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9) return (char)('0' + (key - KeyCode.Alpha0));
            if (key >= KeyCode.Keypad0 && key <= KeyCode.Keypad9) return (char)('0' + (key - KeyCode.Keypad0));
            switch (key)
            {
                case KeyCode.Space: return ' ';
                case KeyCode.Return: case KeyCode.KeypadEnter: return '\n';
                case KeyCode.Comma: return ',';
                case KeyCode.Minus: return '-';
                case KeyCode.Period: return '.';
                case KeyCode.Slash: return '/';
                default: return '\0';
            }
        }
    }
}
