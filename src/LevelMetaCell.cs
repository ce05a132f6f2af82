/*
 * Serves as one reusable table row on the level-select screen, set up in one of three ways: a
 * world title, a row of ordinary level buttons, or a single special-level cell. Each Init method
 * first calls ClearCells, which destroys the level cells that the previous setup created. It then
 * builds new ones under the container and sets the row's own RectTransform height to match the
 * layout. Because the table reuses rows for different indices, every setup rebuilds its children
 * instead of keeping them. The two hand hints are only shown on request from the owning screen.
 */
using System.Collections.Generic;
using Core.Localisation;
using UnityEngine;
using UnityEngine.UI;

    public class LevelMetaCell : Tacticsoft.TableViewCell
    {
        // ----------------------------------------------------------
        // Member Variables
        // ----------------------------------------------------------

        const float TITLE_HEIGHT = 80f;
        const float LEVEL_CELL_HEIGHT = 450f;
        const float SPECIAL_LEVEL_CELL_HEIGHT = 570f;

		[SerializeField]
		LevelSelectCellBase m_cellModel;
        [SerializeField]
		LevelSelectCellBase m_specialLevelCell;
        [SerializeField]
        Text m_titleText;

        [SerializeField]
        GameObject m_titleParent;
        [SerializeField]
        Transform m_container;

        [SerializeField]
        LevelHand m_specialLevelHand;
        [SerializeField]
        LevelHand m_levelHand;

        /// <summary>
        /// Level cells created by the most recent Init call. ClearCells always replaces this with a
        /// new empty list.
        /// </summary>
        List<LevelSelectCellBase> m_levelCells;
        public const string TEXT_KEY = "LevelSelect.World";

        // ----------------------------------------------------------
        // Other Functions
        // ----------------------------------------------------------

        public void Init(int worldIndex, int firstIndex, int nCells, bool hasUnlockedAllLevels)
        {
            m_titleParent.SetActive(false);
			// The world number is written even though the title parent is hidden, so the text is
			// not visible in this layout.
			m_titleText.text = worldIndex.ToString();

            ClearCells();
            // ClearCells has just assigned a new list, so this branch runs and creates nCells
            // fresh copies of m_cellModel.
            if (m_levelCells != null)
            {
                for (int i = 0; i < nCells; ++i)
                {
                    m_levelCells.Add(Instantiate(m_cellModel, m_container));
                }
            }
            // Cell i shows level firstIndex + i. For example, firstIndex 13 with nCells 3
            // configures levels 13, 14 and 15.
            for (int i = 0; i < nCells; ++i)
            {
                if (m_levelCells[i] != null)
                {
                    m_levelCells[i].gameObject.SetActive(true);
                    m_levelCells[i].Configure(worldIndex, firstIndex + i, hasUnlockedAllLevels);
                }
            }

            RectTransform t = gameObject.GetComponent<RectTransform>();
            t.sizeDelta = new Vector2(t.sizeDelta.x, LEVEL_CELL_HEIGHT);
        }

        public void TryShowSpecialLevelHand(int cellIndex)
        {
            // Passes the row index through as the hand's save key, so each special row remembers
            // its own dismissal.
            m_specialLevelHand.TryShow(cellIndex);
        }

        public void TryShowNormalLevelHand()
        {
            // Unlike the special hand, this calls Show directly and skips the saved seen flag.
            m_levelHand.Show();
        }

        /// <summary>
        /// Unity's Destroy takes effect at the end of the frame, so old cells can linger for that
        /// frame. The list is emptied at once, though, so later indexing only sees new cells.
        /// </summary>
        void ClearCells()
        {
            if (m_levelCells != null)
            {
                foreach (LevelSelectCellBase cell in m_levelCells)
                {
                    Destroy(cell.gameObject);
                }
                m_levelCells.Clear();
                m_levelCells = null;
            }

            m_levelCells = new List<LevelSelectCellBase>();
        }

        public void InitAsTitle(int id)
        {
            m_titleParent.SetActive(true);
            // The localised "World" format string receives the id, which the screen passes as a
            // 1-based world number.
            m_titleText.text = string.Format(TextManager.Get(TEXT_KEY), id);

            // A reused row can still hold level buttons from an earlier setup, so clearing them
            // leaves only the title.
            ClearCells();

            RectTransform t = gameObject.GetComponent<RectTransform>();
            t.sizeDelta = new Vector2(t.sizeDelta.x, TITLE_HEIGHT);
        }

        public void InitAsSpecialLevel(int worldIndex, int firstIndex, bool hasUnlockedAllLevels)
        {
            m_titleParent.SetActive(false);
            ClearCells();

            if (m_levelCells != null)
            {
                // Exactly one cell is created, so index 0 below is that special cell. The screen
                // passes the world's last level index as firstIndex.
                m_levelCells.Add(Instantiate(m_specialLevelCell, m_container));
            }

            m_levelCells[0].gameObject.SetActive(true);
            m_levelCells[0].Configure(worldIndex, firstIndex, hasUnlockedAllLevels);

            RectTransform t = gameObject.GetComponent<RectTransform>();
            t.sizeDelta = new Vector2(t.sizeDelta.x, SPECIAL_LEVEL_CELL_HEIGHT);
        }
    }
