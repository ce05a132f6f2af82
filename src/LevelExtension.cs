/*
 * Marks every levelsPerWorld-th level, by zero-based list position, as special, except index 0:
 * with 5 levels per world, indices 4, 9 and 14 are special.
 */
using System;
using System.Collections.Generic;
using LooperServerObject;

public static class LevelExtension
{
	public static bool IsSpecialLevel(this List<LooperServerObject.Level> levelList, LooperServerObject.Level level, int levelsPerWorld)
	{
		int index = levelList.IndexOf(level);
		if (index == 0) return false;
		if ((index+1) % levelsPerWorld == 0)
			return true;
		return false;
	} 
	
	public static bool IsSpecialLevel(this List<LooperServerObject.Level> levelList, int index, int levelsPerWorld)
	{
		if (index == 0) return false;
		if ((index+1) % levelsPerWorld == 0)
			return true;
		return false;
	} 
}
