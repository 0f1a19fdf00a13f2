/*
 * Kinds of world notification: alert, info or reward.
 */
using System;

[Serializable]
public enum WorldNotificationType
{
	Alert,
	Info,
	Reward,
}
