/*
 * Lifecycle states of a world notification, from new to resolved.
 */
using System;

[Serializable]
public enum WorldNotificationState
{
	New,
	Handled,
	InProgress,
	Resolved
}
