/*
 * Shows a pointing-hand hint until the player taps anywhere once, then hides it and saves a flag
 * keyed by the cell index so that TryShow skips that cell from then on. TryShow records the index
 * that Update later uses as the save key, so TryShow should run before the hand can be dismissed.
 */
using Core.Utils;
using UnityEngine;

    public class LevelHand : MonoBehaviour
    {
        [SerializeField]
        GameObject m_visualHand;
        /// <summary>
        /// Save key suffix for the dismissal flag. When the hand is shown through Show alone, this
        /// keeps its last value, or 0 if TryShow never ran.
        /// </summary>
        int m_cellIndex;

        public void TryShow(int cellIndex)
        {
            m_cellIndex = cellIndex;
            var hasSeenVideoReward = false;
            hasSeenVideoReward = SaveDataManager.GetBool("special_level_hand_level_seen_", cellIndex.ToString());
            // The hand appears only if this cell's flag has never been saved as true.
            if (m_visualHand != null && !hasSeenVideoReward)
            {
                Show();
            }
        }

        public void Show()
        {
            m_visualHand.SetActive(true);
        }

        private void Update()
        {
            // Any left-click or touch while the hand is visible counts as seen, wherever it lands.
            if (m_visualHand != null && m_visualHand.activeInHierarchy && Input.GetMouseButtonDown(0))
            {
                m_visualHand.SetActive(false);
                Core.Utils.SaveDataManager.SetBool("special_level_hand_level_seen_", m_cellIndex.ToString(), true);
            }
        }
    }
