/*
 * Keeps in static memory which levels have slow-down or the solution turned on, and how many
 * helping hands each level has received. Nothing here is saved, so the state lasts only as long as
 * the static fields.
 */
using System.Collections.Generic;
using UnityEngine;
using Core.Utils;

public class VideoRewards
{
    private static Dictionary<int, int> s_helpingHandCount = new Dictionary<int, int>();
    private static HashSet<int> s_slowDownActive = new HashSet<int>();
    private static HashSet<int> s_solutionWidget = new HashSet<int>();

    public static bool IsSlowDownActive(int level)
    { 
        return s_slowDownActive.Contains(level);
    }

    public static bool IsSolutionActive(int level)
    {
        return s_solutionWidget.Contains(level);
    }

    public static void ActivateSlowDown(int level)
    {
        if(!s_slowDownActive.Contains(level))
        {
            s_slowDownActive.Add(level);
        }
    }

    public static void ActivateSolution(int level)
    {
        if (!s_solutionWidget.Contains(level))
        {
            s_solutionWidget.Add(level);
        }
    }

    public static int GetHelpingHandCount(int level)
    {
        // A level that has never been granted a helping hand returns 0.
        if (s_helpingHandCount.ContainsKey(level))
        {
            return s_helpingHandCount[level];
        }

        return 0;
    }

    public static void ActivateHelpingHand(int level)
    {
        // The first grant for a level stores 1, and each later grant adds 1.
        if (s_helpingHandCount.ContainsKey(level))
        {
            s_helpingHandCount[level]++;
        }
        else
        {
            s_helpingHandCount.Add(level, 1);
        }
    }
}
