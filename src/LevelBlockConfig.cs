/*
 * Asset, created from the Unity Assets menu, that sets the level grid shape: how many rows make a
 * block and how many levels each row holds.
 */
using UnityEngine;

    [CreateAssetMenu]
    public class LevelBlockConfig : ScriptableObject
    {
        public int RowsPerBlock;
        public int LevelsPerRow;
    }
