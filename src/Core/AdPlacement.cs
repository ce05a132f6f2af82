using UnityEngine;

namespace Core
{
    namespace Ads
    {
        /// <summary>
        /// Reward name and amount are fixed by the constructor and have no setters, so they cannot
        /// change between the ad request and the reward.
        /// </summary>
        public class AdPlacement
        {
            /// <summary>
            /// Holds a reward before showing ad to prevent reward to be changed between ad request and ad done serve. Will be removed after using
            /// </summary>
            private string rewardName;

            /// <summary>
            /// Holds a reward value before showing ad to prevent reward to be changed between ad request and ad done serve. Will be removed after using
            /// </summary>
            private int rewardAmount;

            /// <summary>
            /// The name of the ad placement to be shown
            /// </summary>
            private string placementName;

            public AdPlacement(string placementName, string rewardName, int rewardAmount)
            {
                this.placementName = placementName;
                this.rewardName = rewardName;
                this.rewardAmount = rewardAmount;
            }

            public string getRewardName()
            {
                return rewardName;
            }

            public int getRewardAmount()
            {
                return rewardAmount;
            }

            public string getPlacementName()
            {
                return placementName;
            }

            /// <summary>
            /// Joins the fields with " : ". For example, ("p", "coins", 5) gives "p : coins : 5".
            /// </summary>
            public override string ToString()
            {
                return placementName + " : " + rewardName + " : " + rewardAmount;
            }
        }
    }
}
