/*
 * Marks where balls enter a track. It stores a track index and a starting direction, plays On and
 * Off animations, and places a directional arrow. Track.PositionSpawnPointAtDistance may set the
 * direction to false and then places the arrow. Init resets the direction to true, so Init belongs
 * before that call.
 */
using UnityEngine;
using UI;

public class SpawnPoint : MonoBehaviour
{
    [SerializeField]
    private UIAnimator m_animator = null;

    [SerializeField]
    private GameObject m_arrow = null;

    private const string ANIM_START = "Start";
    private const string ANIM_ON = "On";
    private const string ANIM_OFF = "Off";

    private int m_trackIndex;
    private bool m_startsForward = true;
    private bool m_visible = false;

    public void Init(int trackIndex, bool isVisible)
    {
        this.m_trackIndex = trackIndex;
        this.m_startsForward = true;
        this.m_visible = isVisible;

        // A hidden point disables every child sprite renderer once, and nothing here turns them
        // back on.
        if (isVisible == false)
        {
            SpriteRenderer[] childRenderers = GetComponentsInChildren<SpriteRenderer>();
            foreach (SpriteRenderer childRenderer in childRenderers)
            {
                childRenderer.enabled = false;
            }
        }
    }

    public void SetArrowVisible(bool visible)
    {
        m_arrow.SetActive(visible);
    }

    public void SetStartsForward(bool startsForward)
    {
        m_startsForward = startsForward;
    }

    public bool GetStartsForward()
    {
        return m_startsForward;
    }

    public void SetOn(bool turnOn)
    {
        m_animator.PlayAnimation(turnOn ? ANIM_ON : ANIM_OFF);
    }

    public int GetTrackIndex()
    {
        return m_trackIndex;
    }

    public void SetArrowPosition(Vector3 position, Vector3 direction)
    {
        m_arrow.SetActive(m_visible);
        m_arrow.transform.position = position;

        // Rotate adds to the arrow's current rotation, turning it by the signed angle from
        // Vector3.left to direction about the z axis; for example, a direction of Vector3.up gives
        // -90 degrees.
        float angle = Vector3.SignedAngle(Vector3.left, direction, Vector3.forward);
        m_arrow.transform.Rotate(Vector3.forward, angle);
    }
}
