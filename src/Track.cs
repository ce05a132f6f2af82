/*
 * Builds a Bezier track from server path data and moves balls along it. Init caches the curve
 * components and creates the points. PositionSpawnPointAtDistance places a spawn point and also
 * caches the curve length that ball creation and CalculateTrackSpeed rely on. Update advances game
 * and example balls by speed times frame time until a BallsCollided event arrives. Open tracks
 * treat a 0 to 1 fraction as a trip out and back, and closed tracks that are not reversed mirror
 * positions and move with a negative sign.
 */
using System.Collections.Generic;
using Core.Utils;
using UnityEngine;
using BansheeGz.BGSpline.Curve;
using BansheeGz.BGSpline.Components;

public class Track : MonoBehaviour
{
    public const string BEAT_CATEGORY = "beat";

    [SerializeField]
    private Ball m_prefabEvilBall = null;

    private const float ARROW_MOVE_DISTANCE = 0.45f;
    private const float ARROW_RADIUS = 0.45f;

    private BGCurve m_bgCurve;
    private BGCcMath m_math;
    private float m_timer;
    /// <summary>
    /// Curve length, assigned only in PositionSpawnPointAtDistance. It stays 0 until a spawn point
    /// is positioned, so ball setup and CalculateTrackSpeed would see a zero-length track before
    /// then.
    /// </summary>
    private float m_totalDistance;
    /// <summary>
    /// Set by any BallsCollided event and never cleared here, so after one collision this track
    /// stops moving its balls for good.
    /// </summary>
    private bool m_ballsDead = false;

    private LooperServerObject.Level.Track m_serverTrack;
    private LooperServerObject.LevelBezierInfo.BezierCurve m_serverBezierCurve;
    private List<Ball> m_gameBalls = new List<Ball>();
    private List<Ball> m_exampleBalls = new List<Ball>();

    private float m_trackSpeed = 0f;
    public void Awake()
    {
        GameEvents.BallsCollided += OnCollided;
    }

    public void OnDestroy()
    {
        GameEvents.BallsCollided -= OnCollided;
    }

    private void OnCollided()
    {
        m_ballsDead = true;
    }

    void Start()
    {
    }
    
    /// <summary>
    /// Needs a BGCurve and a BGCcMath on this GameObject, and must run before the other methods.
    /// </summary>
    public void Init(LooperServerObject.Level.Track serverTrack, LooperServerObject.LevelBezierInfo.BezierCurve serverBezierCurve, float scale)
    {
        m_bgCurve = GetComponent<BGCurve>();
        m_math = m_bgCurve.GetComponent<BGCcMath>();

        this.m_serverTrack = serverTrack;
        this.m_serverBezierCurve = serverBezierCurve;

        ConfigureTrackBezier(scale);
        m_bgCurve.Closed = serverTrack.isClosed;
    }

    /// <summary>
    /// Each path element is a cubic segment with start, startControl, endControl and end. Element 0
    /// adds its start and its end, and each later element adds only its end, so three elements give
    /// four points. A point's first control is the incoming handle and its second is the outgoing
    /// one, taken from the next element's startControl. Where there is no segment on a side, the
    /// point's own position is used. Coordinates are multiplied by scale, with z set to 0.
    /// </summary>
    private void ConfigureTrackBezier(float scale)
    {
        for (int i = 0; i < m_serverBezierCurve.pathElements.Length; ++i)
        {
            LooperServerObject.LevelBezierInfo.PathElement pathElement = m_serverBezierCurve.pathElements[i];
            Vector3 point;
            Vector3 direction;
            Vector3 directionPoint;
            if (i == 0)
            {
                // With a single element there is no next element, so the end point's outgoing
                // handle falls back to its own position.
                LooperServerObject.LevelBezierInfo.PathElement nextPathElement = (m_serverBezierCurve.pathElements.Length > 1) ? m_serverBezierCurve.pathElements[i + 1] : null;

                point = new Vector3(pathElement.start.x * scale, pathElement.start.y * scale, 0f);
                direction = new Vector3(point.x, point.y);
                directionPoint = new Vector3(pathElement.startControl.x * scale, pathElement.startControl.y * scale);
                m_bgCurve.AddPoint(new BGCurvePoint(m_bgCurve, point, BGCurvePoint.ControlTypeEnum.BezierIndependant, direction, directionPoint));

                point = new Vector3(pathElement.end.x * scale, pathElement.end.y * scale, 0f);
                direction = new Vector3(pathElement.endControl.x * scale, pathElement.endControl.y * scale);
                if (nextPathElement != null)
                {
                    directionPoint = new Vector3(nextPathElement.startControl.x * scale, nextPathElement.startControl.y * scale);
                }
                else
                {
                    directionPoint = new Vector3(point.x, point.y);
                }
                m_bgCurve.AddPoint(new BGCurvePoint(m_bgCurve, point, BGCurvePoint.ControlTypeEnum.BezierIndependant, direction, directionPoint));
            }
            else if (i == m_serverBezierCurve.pathElements.Length - 1)
            {
                point = new Vector3(pathElement.end.x * scale, pathElement.end.y * scale, 0f);
                direction = new Vector3(pathElement.endControl.x * scale, pathElement.endControl.y * scale);
                directionPoint = new Vector3(point.x, point.y);
                m_bgCurve.AddPoint(new BGCurvePoint(m_bgCurve, point, BGCurvePoint.ControlTypeEnum.BezierIndependant, direction, directionPoint));
            }
            else
            {
                LooperServerObject.LevelBezierInfo.PathElement nextPathElement = m_serverBezierCurve.pathElements[i + 1];
                point = new Vector3(pathElement.end.x * scale, pathElement.end.y * scale, 0f);
                direction = new Vector3(pathElement.endControl.x * scale, pathElement.endControl.y * scale);
                directionPoint = new Vector3(nextPathElement.startControl.x * scale, nextPathElement.startControl.y * scale);
                m_bgCurve.AddPoint(new BGCurvePoint(m_bgCurve, point, BGCurvePoint.ControlTypeEnum.BezierIndependant, direction, directionPoint));
            }
        }
    }

    /// <summary>
    /// distance is a fraction of the curve length. On an open track it is doubled: 0.3 becomes 0.6
    /// facing forward, while 0.7 becomes 1.4, folds back to 0.6 and makes the point start
    /// backwards. On a closed track that is not reversed, the fraction is mirrored, so 0.25 lands
    /// at 0.75.
    /// </summary>
    public void PositionSpawnPointAtDistance(SpawnPoint spawnPoint, float distance)
    {
        m_totalDistance = m_math.GetDistance();

        if (!m_serverTrack.isClosed)
        {
            distance *= 2f;
            if (distance > 1f)
            {
                distance = 1f - (distance - 1f);
                spawnPoint.SetStartsForward(false);
            }
        }
        else
        {
            if (!m_serverTrack.isReversed)
            {
                distance = 1f - distance;
            }
        }

        Vector3 spawnPosition = m_math.CalcPositionByDistance(m_totalDistance * distance);
        spawnPoint.transform.position = spawnPosition;

        LooperServerObject.LooperGameSettings gameSettings = LooperGameSettingsManager.Instance.GetGameSettings();
        if (gameSettings.spawnPointIndicatorVisible)
        {
            // The arrow aims at a spot ARROW_MOVE_DISTANCE along the curve. That offset is negated
            // for closed tracks that are not reversed and for open-track points that start
            // backwards.
            float movingOffset = ARROW_MOVE_DISTANCE;

            if (m_serverTrack.isClosed)
            {
                if (!m_serverTrack.isReversed)
                {
                    movingOffset = -movingOffset;
                }
            }
            else
            {
                if (!spawnPoint.GetStartsForward())
                {
                    movingOffset = -movingOffset;
                }
            }

            float startingDistance = (m_totalDistance * distance + movingOffset);
            // Wraps the point back onto the curve; for example, with length 10, a spawn at 0.2 and
            // an offset of -0.45 gives -0.25, which becomes 9.75.
            if (startingDistance < 0f)
            {
                startingDistance = m_totalDistance + startingDistance;
            }
            else if (startingDistance > m_totalDistance)
            {
                startingDistance -= m_totalDistance;
            }

            Vector3 spawnPositionJustAfter = m_math.CalcPositionByDistance(startingDistance);
            Vector3 direction = (spawnPositionJustAfter - spawnPosition).normalized;
            Vector3 arrowPosition = spawnPosition + (direction * ARROW_RADIUS);

            spawnPoint.SetArrowPosition(arrowPosition, direction);
        }

        // This runs after SetArrowPosition, so the indicator setting decides whether the arrow
        // ends up active.
        spawnPoint.SetArrowVisible(gameSettings.spawnPointIndicatorVisible);
    }

    private void UpdateBallMovement()
    {
        // For example, speed 4 over a 0.02 second frame moves 0.08. Only closed tracks that are
        // not reversed negate this, which matches the mirrored spawn placement.
        float distanceToMove = Time.deltaTime * m_trackSpeed;

        if (!m_serverTrack.isReversed)
        {
            if (m_serverTrack.isClosed)
            {
                distanceToMove = -distanceToMove;
            }
        }

        foreach (Ball ball in m_gameBalls)
        {
            ball.ProcessMovement(distanceToMove);
        }

        foreach (Ball exampleBall in m_exampleBalls)
        {
            exampleBall.ProcessMovement(distanceToMove);
        }
    }

	// Update is called once per frame
	void Update()
	{
		if (m_ballsDead == false)
		{
			UpdateBallMovement();
		}
	}

    public void ResetBallPositions()
    {
        foreach (Ball ball in m_gameBalls)
        {
            ball.ResetBallPosition();
        }
    }

    public void RemoveExample()
    {
        for (int i = m_exampleBalls.Count - 1; i >= 0; --i)
        {
            Destroy(m_exampleBalls[i].gameObject);
            m_exampleBalls.RemoveAt(i);
        }
    }

    public GameObject GetBeat()
    {
        // Every coloured ball is cloned from the beat prefab of the item equipped in the beat
        // category.
        var colourableData = Core.Utils.MonoSingleton<InventoryItemThemeManager>.Instance.GetCurrentlyEquippeditemFromCatagory(BEAT_CATEGORY) as BeatAccessor;
        return colourableData.beat;
    }

    public Ball CreateExampleBall(SpawnPoint spawnPoint, Vector3 position, bool forward, Transform parent, int ballIndex, float startTime)
    {
        Ball newBall = SpawnBallAndSetColour(parent, ballIndex);

        float bgDistance;
        // Only the distance along the curve nearest the requested position is kept, and the ball
        // is placed at the given position unchanged.
        m_math.CalcPositionByClosestPoint(position, out bgDistance);
        newBall.transform.position = position;

        // make non-interactive
        newBall.GetComponent<Collider2D>().enabled = false;

        // make transparent
        SpriteRenderer[] renderers = newBall.GetComponentsInChildren<SpriteRenderer>();
        for (int i = 0; i < renderers.Length; i++)
        {
            Color colour = renderers[i].color;
            colour.a = 0.3f;
            renderers[i].color = colour;
        }

        // move to specific place
        float distanceDelta = m_totalDistance * startTime;

        // The preview is pushed ahead by startTime as a fraction of the curve. With length 10 and
        // startTime 0.1, it moves 2 on an open track, 1 on a reversed closed track and -1 on a
        // closed track that is not reversed.
        if (!m_serverTrack.isClosed)
        {
            distanceDelta *= 2f;
        }
        else
        {
            if (!m_serverTrack.isReversed)
            {
                distanceDelta *= -1f;
            }
        }

        m_exampleBalls.Add(newBall);

        newBall.Initialise(m_math, bgDistance, m_totalDistance, m_bgCurve.Closed, forward);
        newBall.ProcessMovement(distanceDelta);

        return newBall;
    }

    private Ball SpawnBallAndSetColour(Transform parent, int ballIndex)
    {
        GameObject beatModel = GetBeat();
        GameObject newObject = Instantiate(beatModel, parent, false);
        Ball newBall = newObject.GetComponent<Ball>();

        //Add new colour set
        BeatColourData colourSet = Core.Utils.MonoSingleton<BeatColourManager>.Instance.GetColourData(ballIndex);
        newBall.SetColour(colourSet);

        return newBall;
    }

    public Ball CreateBall(Vector3 position, bool forward, Transform parent, int ballIndex)
    {
        Ball newBall = SpawnBallAndSetColour(parent, ballIndex);

        float bgDistance;
        m_math.CalcPositionByClosestPoint(position, out bgDistance);
        newBall.transform.position = position;

        m_gameBalls.Add(newBall);
        newBall.Initialise(m_math, bgDistance, m_totalDistance, m_bgCurve.Closed, forward);

        return newBall;
    }

    /// <summary>
    /// Evil balls come from their own prefab with no colour set, but are otherwise tracked like
    /// game balls.
    /// </summary>
    public Ball CreateEvilBall(Vector3 position, bool forward, Transform parent)
    {
        Ball newBall = Instantiate<Ball>(m_prefabEvilBall, parent, false);

        float bgDistance;
        m_math.CalcPositionByClosestPoint(position, out bgDistance);
        newBall.transform.position = position;

        m_gameBalls.Add(newBall);
        newBall.Initialise(m_math, bgDistance, m_totalDistance, m_bgCurve.Closed, forward);

        return newBall;
    }

    /// <summary>
    /// Speed is curve length times animateTime, scaled by the slow-down reward and the start speed;
    /// for example, length 10, animateTime 0.5, no slow-down and start speed 1 give 5 per second.
    /// An animateTime of 0 makes 1/0 infinite and the speed 0.
    /// </summary>
    public void CalculateTrackSpeed()
    {
		int levelIndex = Core.Utils.MonoSingleton<LevelManager>.Instance.GetCurrentLevel();
        LooperServerObject.LooperGameSettings gameSettings = LooperGameSettingsManager.Instance.GetGameSettings();
        float slowDownMultiplier = gameSettings.gameVideoRewards.slowDown.value;
        bool isSlowDownActive = VideoRewards.IsSlowDownActive(levelIndex);
        float slowDownSpeedModifier = isSlowDownActive ? slowDownMultiplier : 1f;

        float startSpeed = gameSettings.dynamicDifficulty.startSpeed;
        if (gameSettings.dynamicDifficulty.active)
        {
            // With dynamic difficulty on, the value stored under "dynamic_difficulty" is used,
            // with the configured speed passed as its fallback.
            startSpeed = SaveDataManager.GetFloat("dynamic_difficulty", startSpeed);
        }

        if (startSpeed == 0)
            startSpeed = 1f;

        m_trackSpeed = (m_totalDistance / (1f / m_serverTrack.animateTime)) * slowDownSpeedModifier * startSpeed;


		int currentLevel = Core.Utils.MonoSingleton<LevelManager>.Instance.GetCurrentLevel();
		// The resume modifier applies only when LevelManager allows slow-down for this level and
		// the modifier is positive; a value of 0 or less leaves the speed unchanged.
		if (Core.Utils.MonoSingleton<LevelManager>.Instance.IsLevelIndexAllowedSlowDownOnResume(currentLevel) && gameSettings.resumeLevelLostSpeedModifier > 0)
		{
			m_trackSpeed *= gameSettings.resumeLevelLostSpeedModifier;
		}
	}
}
