/*
 * Holds inspector-assigned references for a test selection screen: a cell prefab and container,
 * the analytics recording text and background, a done button, action text, a button group, and a
 * client test input field with a names label.
 */
using Core.Analytics;
using Core.Audio;
using Core.Utils;
using EvrarioCrossPromo;
using UnityEngine;
using UnityEngine.UI;

public class ABTestsSelection : MonoBehaviour
{
    [SerializeField]
    private GameObject m_prefabSelectionCell = null;

    [SerializeField]
    private Transform m_cellContainers = null;

    [SerializeField]
    private Text m_recordAnalyticsText = null;

    [SerializeField]
    private Image m_recordAnalyticsBackground = null;

    [SerializeField]
    private Button m_doneButton = null;

    [SerializeField]
    private Text m_actionText = null;

    [SerializeField]
    private GameObject m_buttonsGroup = null;

    [SerializeField]
    private InputField m_clientAbInputField = null;

    [SerializeField]
    private Text m_allClientABTestNames = null;
}
