/*
 * Serializable data shapes that JsonUtility fills from the levels, level curves and settings
 * resources, so field names must match the JSON keys. Inside a level, parts refer to each other by
 * index: each beat points to a spawn point, and each spawn point points to a track. LevelManager
 * pairs each level with its curves through levelResourceID.
 */
using System;

namespace LooperServerObject
{
    // A level as shipped in Resources/levels.json.
    [Serializable]
    public class Level
    {
        public string objectID;
        /// <summary>
        /// This is the key that LevelManager uses to find the level's LevelBezierInfo.
        /// </summary>
        public string levelResourceID;
        public string music;
        public Track[] tracks;
        public SpawnPoint[] spawnPoints;
        public Beat[] beats;

        [Serializable]
        public class Track
        {
            public bool isClosed;
            public bool isReversed;
            public float animateTime; // laps per second
        }

        [Serializable]
        public class SpawnPoint
        {
            /// <summary>
            /// Index into this level's tracks array.
            /// </summary>
            public int trackIndex;
            public float spawnPosition;
            public bool hasEnemy;
        }

        [Serializable]
        public class Beat
        {
            /// <summary>
            /// Index into this level's spawnPoints array.
            /// </summary>
            public int spawnPointIndex;
            public float ghostStartTimer;
        }
    }

    // The tracks' cubic bezier curves (one per track) and the level thumbnail.
    [Serializable]
    public class LevelBezierInfo
    {
        public string imageUrl;
        public BezierCurve[] bezierCurves;

        [Serializable]
        public class BezierCurve
        {
            public PathElement[] pathElements;
        }

        [Serializable]
        public class PathElement
        {
            /// <summary>
            /// Each element is one cubic bezier segment that runs from start to end, with two
            /// control points between them.
            /// </summary>
            public Point start;
            public Point startControl;
            public Point endControl;
            public Point end;
        }

        [Serializable]
        public class Point
        {
            public float x;
            public float y;
        }
    }

    // Resources/settings.json.
    [Serializable]
    public class LooperGameSettings
    {
        public GameVideoRewards gameVideoRewards;
        public float gameOverDelay;
        public int nextLevelAutoPressTime;
        public float resumeLevelLostSpeedModifier;
        public DynamicDifficulty dynamicDifficulty;
        public string[] specialLevelGiveAwayRarityCodes;
        public float specialLevelPrizeGiveAwayDelay;
        public PerformanceShaderSettings performanceShaderSettings;
        public bool showSpecialLevelPreviewImage;
        public bool spawnPointIndicatorVisible;
        public SubscriptionSettings subscriptionSettings;
        public LooperSubscriptionSettings looperSubscriptionSettings;
        public int rateAppAfterXChallenges;
        /// <summary>
        /// LevelManager returns this same value as the XP for every level.
        /// </summary>
        public int xpPerLevel;

        [Serializable]
        public class GameVideoRewards
        {
            public bool appearOnTop;
            public VideoReward helpingHand;
            public VideoReward slowDown;
            public VideoReward solution;
            public VideoReward skip;
        }

        [Serializable]
        public class VideoReward
        {
            public bool active;
            public int loseThreshold;
            public int reappearEveryX;
            public float value;
        }

        [Serializable]
        public class DynamicDifficulty
        {
            public bool active;
            /// <summary>
            /// LooperSaveManager steps from this speed when no difficulty value has been saved yet.
            /// </summary>
            public float startSpeed;
        }

        [Serializable]
        public class PerformanceShaderSettings
        {
            public int requiredMemoryForTrackShaderAndroid;
        }

        [Serializable]
        public class SubscriptionSettings
        {
            public bool enabled;
            /// <summary>
            /// SubscriptionManager shows the full-screen pop-up only after at least this many days
            /// since install.
            /// </summary>
            public int showSubscriptionButtonAfterXDays;
        }

        [Serializable]
        public class LooperSubscriptionSettings
        {
            public int[] levelsToUseVIPTracksOn;
            public int numberOfSpecialLevels;
            public int subscriptionLengthMonthly;
            public int showVIPButtonOnLevelCompleteEveryX;
            public int showOnceAfterXWins;
            public int showAfterYWins;
            public int loopYFor;
        }
    }
}
