/*
 * Holds one log line: its text, its colour and a time value.
 */
using System.Diagnostics;
using UnityEngine;
using Debug=UnityEngine.Debug;

public class LogMessage {
	public float Time;
	public string Text;
	public Color Color;
}
