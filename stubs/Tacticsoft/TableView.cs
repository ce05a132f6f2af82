// Stand-in for the Tacticsoft TableView package: a virtualised vertical list with recycled cells.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tacticsoft
{
    public interface ITableViewDataSource
    {
        int GetNumberOfCellsForTableView(TableView tableView);
        float GetSizeForIndexInTableView(TableView tableView, int row);
        TableViewCell GetCellForIndexInTableView(TableView tableView, int row);
    }

    public class TableViewCell : MonoBehaviour
    {
        public virtual string reuseIdentifier
        {
            get { return GetType().Name; }
        }
    }

    public class TableView : MonoBehaviour
    {
        public ITableViewDataSource dataSource;

        // Created lazily so an instantiated copy never shares the prefab's collections.
        private float[] m_rowTops;
        private Dictionary<int, TableViewCell> m_visible;
        private Dictionary<string, Stack<TableViewCell>> m_pool;
        private float m_scroll;

        public float scroll
        {
            get { return m_scroll; }
            // In this stub, rows move only when scroll is set or ReloadData runs. Tacticsoft's
            // TableView instead also refreshes its visible rows whenever its ScrollRect moves, so
            // a user drag updates it too.
            set
            {
                m_scroll = value;
                Layout();
            }
        }

        // A scroll view stops at its ends: 0 .. content height - viewport height.
        private float ClampScroll(float value)
        {
            float max = m_rowTops == null ? 0f : m_rowTops[m_rowTops.Length - 1] - ViewportHeight();
            return Math.Clamp(value, 0f, Math.Max(0f, max));
        }

        public void ReloadData()
        {
            int rows = dataSource == null ? 0 : dataSource.GetNumberOfCellsForTableView(this);
            m_rowTops = new float[rows + 1];
            for (int i = 0; i < rows; i++)
            {
                m_rowTops[i + 1] = m_rowTops[i] + dataSource.GetSizeForIndexInTableView(this, i);
            }
            if (m_visible != null)
            {
                // Last row first, so the rows shown again get back their own cells.
                List<int> shown = new List<int>(m_visible.Keys);
                shown.Sort();
                for (int i = shown.Count - 1; i >= 0; i--)
                {
                    Recycle(m_visible[shown[i]]);
                }
                m_visible.Clear();
            }
            Layout();
        }

        public float GetScrollForIndex(int row, bool above)
        {
            if (m_rowTops == null || m_rowTops.Length < 2)
            {
                return 0f;
            }
            row = Math.Clamp(row, 0, m_rowTops.Length - 2);
            return above ? m_rowTops[row] : m_rowTops[row + 1] - ViewportHeight();
        }

        public TableViewCell GetCellAtIndex(int row)
        {
            TableViewCell cell;
            return m_visible != null && m_visible.TryGetValue(row, out cell) ? cell : null;
        }

        public TableViewCell GetReusableCell(string reuseIdentifier)
        {
            Stack<TableViewCell> stack;
            if (m_pool != null && m_pool.TryGetValue(reuseIdentifier, out stack))
            {
                while (stack.Count > 0)
                {
                    TableViewCell cell = stack.Pop();
                    if (cell != null)
                    {
                        return cell;
                    }
                }
            }
            return null;
        }

        private float ViewportHeight()
        {
            RectTransform rect = GetComponent<RectTransform>();
            return rect != null ? rect.rect.height : 0f;
        }

        private void Recycle(TableViewCell cell)
        {
            if (cell == null)
            {
                return;
            }
            cell.gameObject.SetActive(false);
            if (m_pool == null)
            {
                m_pool = new Dictionary<string, Stack<TableViewCell>>();
            }
            Stack<TableViewCell> stack;
            if (!m_pool.TryGetValue(cell.reuseIdentifier, out stack))
            {
                stack = m_pool[cell.reuseIdentifier] = new Stack<TableViewCell>();
            }
            stack.Push(cell);
        }

        // Keeps cells only for the rows intersecting [scroll, scroll + viewport height].
        private void Layout()
        {
            if (m_rowTops == null)
            {
                return;
            }
            if (m_visible == null)
            {
                m_visible = new Dictionary<int, TableViewCell>();
            }
            m_scroll = ClampScroll(m_scroll);
            float top = m_scroll;
            float bottom = m_scroll + ViewportHeight();
            int rows = m_rowTops.Length - 1;
            foreach (int row in new List<int>(m_visible.Keys))
            {
                if (row >= rows || m_rowTops[row + 1] <= top || m_rowTops[row] >= bottom)
                {
                    Recycle(m_visible[row]);
                    m_visible.Remove(row);
                }
            }
            for (int row = 0; row < rows && m_rowTops[row] < bottom; row++)
            {
                if (m_rowTops[row + 1] <= top)
                {
                    continue;
                }
                TableViewCell cell;
                if (!m_visible.TryGetValue(row, out cell))
                {
                    cell = dataSource.GetCellForIndexInTableView(this, row);
                    // In this stub, cells are parented directly to the TableView's own transform.
                    // Tacticsoft's TableView instead places them inside its ScrollRect's content.
                    cell.transform.SetParent(transform, false);
                    cell.gameObject.SetActive(true);
                    m_visible[row] = cell;
                }
                RectTransform rect = cell.GetComponent<RectTransform>();
                if (rect != null)
                {
                    rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, -(m_rowTops[row] - m_scroll));
                }
            }
        }
    }
}
