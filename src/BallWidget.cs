/*
 * Shows one ball as empty, filled or invalid by switching two child objects so that at most one of
 * them is visible. SetEnabled hides or shows the whole widget.
 */
using UnityEngine;

public class BallWidget : MonoBehaviour
{
    [SerializeField] private GameObject m_fill;
    [SerializeField] private GameObject m_invalid;

    public void SetEnabled(bool enabled)
    {
        gameObject.SetActive(enabled);
    }

    public void SetEmpty()
    {
        m_fill.SetActive(false);
        m_invalid.SetActive(false);
    }

    public void SetFilled()
    {
        m_fill.SetActive(true);
        m_invalid.SetActive(false);
    }

    public void SetInvalid()
    {
        m_fill.SetActive(false);
        m_invalid.SetActive(true);
    }
}
