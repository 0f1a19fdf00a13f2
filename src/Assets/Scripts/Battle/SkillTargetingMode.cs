/*
 * Bit flags for skill targeting; Self is zero, and combined values pair All or Random with Friend
 * or Enemy.
 */
using System;

[Serializable, Flags]
public enum SkillTargetingMode
{
	Self		= 0,
	Friend		= 1 << 0,
	Enemy		= 1 << 1,
	All			= 1 << 2,            
	Random		= 1 << 3,      
	
	AllFriends	= All | Friend,
	AllEnemies	= All | Enemy,
	
	RandomFriend	= Random | Friend,
	RandomEnemy		= Random | Enemy
}
