/*
 * Holds inspector references for one test row: name label, option prefab and option parent.
 */
using UnityEngine;
using UnityEngine.UI;

public class ABTestSelectionCell : MonoBehaviour
{
    [SerializeField]
    private GameObject m_prefabOption = null;

    [SerializeField]
    private Text m_testName = null;

    [SerializeField]
    private Transform m_optionItemRoot = null;
}
