/*
 * Moves a beat along a spline by distance. Initialise stores the curve, start distance, track
 * length, closed flag and direction; each ProcessMovement call advances by the given distance and
 * places the transform at that point on the curve, and ResetBallPosition restores the start. A
 * trigger contact with another Ball raises the balls-collided event.
 */
using UnityEngine;
using BansheeGz.BGSpline.Components;

// A beat moving along its track's curve; two beats touching end the level.
public class Ball : MonoBehaviour
{
    private BGCcMath m_math;
    private float m_distance;
    private float m_startDistance;
    private float m_totalDistance;
    private bool m_closed;
    private bool m_forward;
    private bool m_startForward;

    public void Initialise(BGCcMath math, float distance, float totalDistance, bool closed, bool forward)
    {
        m_math = math;
        m_distance = m_startDistance = distance;
        m_totalDistance = totalDistance;
        m_closed = closed;
        m_forward = m_startForward = forward;
    }

    // Closed tracks wrap around; open tracks turn back at either end.
    public void ProcessMovement(float delta)
    {
        // Before Initialise, or on a track of zero length, the ball does not move.
        if (m_math == null || m_totalDistance <= 0f)
        {
            return;
        }

        m_distance += m_forward ? delta : -delta;
        if (m_closed)
        {
            // C# % keeps the sign of the dividend, so -1 % 10 is -1; adding the length then gives
            // 9.
            m_distance %= m_totalDistance;
            if (m_distance < 0f)
            {
                m_distance += m_totalDistance;
            }
        }
        else
        {
            // Reflects off the ends and flips direction each time. With length 10, distance 12
            // becomes 8 moving backward and -3 becomes 3; the loop also handles a step longer than
            // the whole track.
            while (m_distance > m_totalDistance || m_distance < 0f)
            {
                m_distance = m_distance > m_totalDistance ? 2f * m_totalDistance - m_distance : -m_distance;
                m_forward = !m_forward;
            }
        }
        transform.position = m_math.CalcPositionByDistance(m_distance);
    }

    public void ResetBallPosition()
    {
        m_distance = m_startDistance;
        m_forward = m_startForward;
        if (m_math != null)
        {
            transform.position = m_math.CalcPositionByDistance(m_distance);
        }
    }

    public void SetColour(BeatColourData colour)
    {
        foreach (SpriteRenderer spriteRenderer in GetComponentsInChildren<SpriteRenderer>(true))
        {
            spriteRenderer.color = colour.m_bodyColour;
        }
    }

    public float GetColliderRadius()
    {
        return GetComponent<CircleCollider2D>().radius;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.GetComponent<Ball>() != null)
        {
            GameEvents.SendBallsCollidedEvent();
        }
    }
}
