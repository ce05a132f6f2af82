/*
 * Builds a playable level from server data: it fits the Bezier track outlines to the screen,
 * creates one Track per server track, then in a coroutine one frame later captures each track to a
 * sprite, places spawn points and enemy balls, and lights the first spawn point of the beat
 * sequence. Spawn steps through the level's beats in order using m_currentSpawnLocation, creating
 * a ball on the spawn point's track and raising the matching music layer. Music layers are looped
 * AudioSources, all started silently together, and only their volumes are switched afterwards.
 * Captured sprites are cached statically by level resource ID so reloading the same level reuses
 * them. The first ball collision mutes the music and ends the game.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using Core;
using Core.Utils;
using Core.UI;
using Core.Audio;
using Evrario.Market;

public class Level : MonoBehaviour
{
	/// <summary>
	/// Instantiated once per server track under m_trackContainer; the prefab must carry a Track
	/// component.
	/// </summary>
	[SerializeField] private GameObject m_prefabTrack;
	[SerializeField] private RenderedTrackImageBase m_prefabRenderedImage; // The image will look correct if m_prefabTrack won't actually be a child of this object's tranform
	/// <summary>
	/// Used instead of m_prefabRenderedImage when system memory is below the configured track
	/// shader memory requirement.
	/// </summary>
	[SerializeField] private RenderedTrackImageBase m_prefabRenderedImageSimplified;
	/// <summary>
	/// Instantiated once per server spawn point; the prefab must carry a SpawnPoint component.
	/// </summary>
	[SerializeField] private GameObject m_prefabSpawnPoint;

	/// <summary>
	/// Scaled and positioned in Init so track geometry in server coordinates fits the screen; its Y
	/// scale is negated, which flips the server's Y axis.
	/// </summary>
	[SerializeField] private Transform m_trackContainer;
	[SerializeField] private Transform m_spawnPointContainer;
	[SerializeField] private Transform m_ballContainer;

	/// <summary>
	/// Fallback music used when neither a VIP track nor the server-named music resource gives a
	/// SoundLayers.
	/// </summary>
	[SerializeField] private SoundLayers m_defaultSoundLayers;

	const float GAP_AT_END_OF_SHIMMER_ANIM = 0.5f; // This value is based on both the sound length and animation lengths
	/// <summary>
	/// Fraction of screen width kept clear on each side of the level: 0.10 on a 1080-pixel-wide
	/// screen leaves 108 pixels per side.
	/// </summary>
	const float LEVEL_TO_EDGE_SPACING_FACTOR_X = 0.10f;
	/// <summary>
	/// Fraction of screen height kept clear at top and bottom; MoveDown also uses half of it as its
	/// downward shift.
	/// </summary>
	const float LEVEL_TO_EDGE_SPACING_FACTOR_Y = 0.20f;
	/// <summary>
	/// Ball diameter as a fraction of the playable width; ScaleBallToPlayableArea sizes each ball
	/// so its collider diameter is 7.5% of that width.
	/// </summary>
	public const float PLAYABLE_WIDTH_TO_BALL_DIAMETER_SCALE = 0.075f;

	const bool ENABLE_BALLS_PULSING = false;
	/// <summary>
	/// Resources subfolder that the server's music name is appended to.
	/// </summary>
	const string MUSIC_SCRIPTABLE_OBJECTS_DIR = "MusicScriptableObjects/";

	/// <summary>
	/// Mixer group name looked up in the AudioManager's mixer; the first match receives every music
	/// source.
	/// </summary>
	private const string MUSIC_GROUP = "Music";

	/// <summary>
	/// Index into m_serverLevel.beats of the next ball to spawn, which also equals the number of
	/// balls spawned so far, so the layer of the latest ball is m_currentSpawnLocation - 1.
	/// </summary>
	private int m_currentSpawnLocation;

	private LooperServerObject.Level m_serverLevel;
	/// <summary>
	/// Looked up by levelResourceID; bezierCurves[i] pairs with m_serverLevel.tracks[i].
	/// </summary>
	private LooperServerObject.LevelBezierInfo m_levelBezierInfo;

	private List<Track> m_tracks;
	private List<SpawnPoint> m_spawnPoints;
	private List<Ball> m_balls;
	/// <summary>
	/// One looping AudioSource per music layer, in the order of m_soundLayers.soundLayers, so
	/// source n plays layer n.
	/// </summary>
	private List<AudioSource> m_audioSources = new List<AudioSource>();

	private float m_levelScale;
	private Vector2 m_levelOffset;
	private float m_musicTimer;
	/// <summary>
	/// Longest layer clip length in seconds; stays -1 until InitBallsPulsing finds a clip.
	/// </summary>
	private float m_musicDuration = -1;
	/// <summary>
	/// Volume given to whichever layers are currently audible; silent layers stay at 0.
	/// </summary>
	private float m_musicVolume = 1.0f;

	/// <summary>
	/// Set by the first ball collision so later collisions in the same level are ignored.
	/// </summary>
	private bool m_gameOver;

	private SoundLayers m_soundLayers;

	private List<RenderedTrackImageBase> m_renderedTrackImages = new List<RenderedTrackImageBase>();

	/// <summary>
	/// Sprites captured for the last loaded level, indexed by track and shared by all Level
	/// instances, so loading the same level again skips recapture.
	/// </summary>
	private static List<Sprite> s_lastSpritesLoaded = new List<Sprite>();
	/// <summary>
	/// Resource ID of the level whose sprites are in s_lastSpritesLoaded.
	/// </summary>
	static string s_lastLevelIdLoaded;

	/// <summary>
	/// Remembers which VIP SoundLayers each level number got during this run, so replaying a level
	/// keeps the same music instead of advancing the saved rotation.
	/// </summary>
	private static Dictionary<int, SoundLayers> s_audioTrackToLevel = new Dictionary<int, SoundLayers>();

	/// <summary>
	/// The lists must exist before Init runs; each handler subscribed here is removed in OnDestroy
	/// so a destroyed level receives no events.
	/// </summary>
	private void Awake()
	{
		m_tracks = new List<Track>();
		m_spawnPoints = new List<SpawnPoint>();

		GameEvents.LevelCompleted += HandleLevelCompleted;
		GameEvents.BallsCollided += HandleBallsCollided;
		GameEvents.SlowDownActivated += HandleSlowDownActivated;
		GameEvents.SolutionActivated += HandleSolutionActivated;
	}

	private void OnDestroy()
	{
		GameEvents.LevelCompleted -= HandleLevelCompleted;
		GameEvents.BallsCollided -= HandleBallsCollided;
		GameEvents.SlowDownActivated -= HandleSlowDownActivated;
		GameEvents.SolutionActivated -= HandleSolutionActivated;
	}

	/// <summary>
	/// Every later step reads m_serverLevel, so it is set first. Without Bezier info no tracks,
	/// balls or spawn points are created, but music is still set up. The offset comes out already
	/// in scaled units, so it is applied directly as the container's position; spawn points wait
	/// for a coroutine because track images must be captured first.
	/// </summary>
	public void Init(LooperServerObject.Level level)
	{
		m_serverLevel = level;
		m_levelBezierInfo = MonoSingleton<LevelManager>.Instance.GetLevelBezierInfo(m_serverLevel.levelResourceID);

		if(m_levelBezierInfo != null)
		{
			FindTrackBoundsAndScale(out m_levelScale, out m_levelOffset);

			CreateTracksFromLevel(1.0f);
			
			m_balls = new List<Ball>();

			// The offset's Y is negated to match the flipped Y scale.
			m_trackContainer.localScale = new Vector3(m_levelScale, -m_levelScale, 1.0f);
			m_trackContainer.position = new Vector3(m_levelOffset.x, -m_levelOffset.y, 0.0f);

			StartCoroutine(TryCreateSpawnPoint());
		}

		CreateMusicTracks();
		InitBallsPulsing();
	}

	void Update()
	{
		AnimateBalls();
	}

	private void HandleSlowDownActivated()
	{
		// Activating slow down changes the speed of the balls 
		CalculateTracksSpeed();
	}

	/// <summary>
	/// The first yield skips a frame so the newly instantiated tracks exist before capture. Spawn
	/// points must exist before speeds, enemy balls and the first highlight, and the rendered
	/// images must exist before SetSpawnPointOn highlights one of them.
	/// </summary>
	private IEnumerator TryCreateSpawnPoint()
	{
		yield return null;
		yield return StartCoroutine(GenerateTrackImages());

		CreateSpawnPointsFromLevel();
		CalculateTracksSpeed();
		CreateEvilBeats();
		EnableAllRenderedTrackImages(true);

		SetSpawnPointOn(0, true);

		// When the solution reward is active for this level, ghost example balls are shown
		// straight away.
		if(VideoRewards.IsSolutionActive(MonoSingleton<LevelManager>.Instance.GetCurrentLevel()))
		{
			SpawnExample();
		}

		LooperServerObject.LooperGameSettings gameSettings = LooperGameSettingsManager.Instance.GetGameSettings();
		// Shifts the level down when video reward UI is configured to appear on top, except on
		// level 0.
		if(gameSettings.gameVideoRewards.appearOnTop && MonoSingleton<LevelManager>.Instance.GetCurrentLevel() != 0)
		{
			MoveDown();
		}
	}

	private void HandleSolutionActivated()
	{
		SpawnExample();
	}

	/// <summary>
	/// Used during capture so each grabbed image contains a single track.
	/// </summary>
	private void HideAllTracksExcept(int indexKeep)
	{
		for(int i = 0; i < m_tracks.Count; ++i)
		{
			Track track = m_tracks[i];
			track.gameObject.SetActive(i == indexKeep);
		}
	}

	/// <summary>
	/// For a new level ID, each track is shown alone and captured at end of frame; for the same ID
	/// the cached sprites are reused by index. Either way one rendered image per track is created,
	/// every track is reactivated afterwards, and the level loading event is sent with false.
	/// </summary>
	private IEnumerator GenerateTrackImages()
	{
		bool isNewLevelId = s_lastLevelIdLoaded != m_serverLevel.levelResourceID;

		if(isNewLevelId)
		{
			UnloadUnusedSprites();
		}

		for(int i = 0; i < m_tracks.Count; ++i)
		{
			if(isNewLevelId)
			{
				HideAllTracksExcept(i);
				Utils.RenderCameraWorld renderCamera = MonoSingleton<Utils.RenderCameraWorld>.Instance;
				// The capture is 80% of screen height, rounded up: a 1920-pixel-high screen gives
				// 1536.
				WaitForEndOfFrame waitForEndOfFrame = renderCamera.SetupCapture(Screen.width, Mathf.CeilToInt(Screen.height * 0.8f));
				yield return waitForEndOfFrame;
			}
			
			GrabTrackTextures(i);
		}

		for(int i = 0; i < m_tracks.Count; ++i)
		{
			Track track = m_tracks[i];
			track.gameObject.SetActive(true);
		}

		// Set only after every grab, because GrabTrackTextures compares against the previous ID to
		// choose between capturing and reusing.
		s_lastLevelIdLoaded = m_serverLevel.levelResourceID;

        GameEvents.SendLevelLoadingEvent(false);
    }

	/// <summary>
	/// Textures are destroyed along with their sprites, because destroying a sprite leaves its
	/// texture alive.
	/// </summary>
	private void UnloadUnusedSprites()
	{
		// We will leak memory if we don't delete textures and sprites which we do not need anymore
		foreach(Sprite sprite in s_lastSpritesLoaded)
		{
			Destroy(sprite.texture);
			Destroy(sprite);
		}

		s_lastSpritesLoaded.Clear();
	}

	/// <summary>
	/// With no performance shader settings the full prefab is used. A new level ID takes the
	/// texture just captured by RenderCameraWorld and caches a sprite for it; otherwise the cached
	/// sprite at the same track index is reused, so the track count must match the cached level's.
	/// The image starts hidden until EnableAllRenderedTrackImages shows it.
	/// </summary>
	private void GrabTrackTextures(int index)
	{
		RenderedTrackImageBase renderedImage = null;
		Sprite sprite;

		LooperServerObject.LooperGameSettings settings = LooperGameSettingsManager.Instance.GetGameSettings();
		int totalSystemMemory = SystemInfo.systemMemorySize;
		bool useSimplified = false;

		if(settings.performanceShaderSettings != null && totalSystemMemory < settings.performanceShaderSettings.requiredMemoryForTrackShaderAndroid)
		{
			useSimplified = true;
			renderedImage = Instantiate(m_prefabRenderedImageSimplified);
		}

		if(!useSimplified)
		{
			renderedImage = Instantiate(m_prefabRenderedImage);
		}

		renderedImage.transform.SetParent(transform, false);

		if(s_lastLevelIdLoaded != m_serverLevel.levelResourceID)
		{
			Texture2D grabbedTexture = MonoSingleton<Utils.RenderCameraWorld>.Instance.RetrieveTexture();
			sprite = Sprite.Create(grabbedTexture, new Rect(0.0f, 0.0f, grabbedTexture.width, grabbedTexture.height), new Vector2(0.5f, 0.5f));
			s_lastSpritesLoaded.Add(sprite);
		}
		else
		{
			sprite = s_lastSpritesLoaded[index];
		}
		
		renderedImage.SetSprite(sprite);
		renderedImage.ShowAsHighlighted(false);

		m_renderedTrackImages.Add(renderedImage);
		// Scale so same as screen width
		float w = renderedImage.GetSpriteBoundsX();
		float orthographicHeight = Camera.main.orthographicSize * 2.0f;
		// Screen width in world units: orthographic size 5 gives a height of 10, and on 1080x1920
		// that is 10 / 1920 * 1080 = 5.625 units.
		float convertSpriteToWorldUnitsToScreenPixels = orthographicHeight / Screen.height * Screen.width;
		Vector3 scale = transform.localScale;
		scale.x = convertSpriteToWorldUnitsToScreenPixels / w;

			// Y copies X so the sprite keeps its aspect ratio.
			scale.y = scale.x;
		renderedImage.transform.localScale = scale;
		renderedImage.gameObject.SetActive(false);
	}

	private void CalculateTracksSpeed()
	{
		for(int i = 0; i < m_tracks.Count; i++)
		{
			m_tracks[i].CalculateTrackSpeed();
		}
	}

	private void EnableAllRenderedTrackImages(bool enable)
	{
		foreach(RenderedTrackImageBase renderedTrack in m_renderedTrackImages)
		{
			renderedTrack.gameObject.SetActive(enable);
		}
	}

	// Creates a scaled, game-object track from the server's level
	private void CreateTracksFromLevel(float scale)
	{
		// Index i ties each server track to its curve, so bezierCurves needs at least as many
		// entries as tracks. Scale 1 is passed because the container's transform does the fitting.
		for(int i = 0; i < m_serverLevel.tracks.Length; i++)
		{			
			LooperServerObject.Level.Track serverTrack = m_serverLevel.tracks[i];
			LooperServerObject.LevelBezierInfo.BezierCurve serverBezierCurve = m_levelBezierInfo.bezierCurves[i];
			GameObject newTrack = Instantiate(m_prefabTrack);

			newTrack.transform.SetParent(m_trackContainer, false);

			Track track = newTrack.GetComponent<Track>();
			track.Init(serverTrack, serverBezierCurve, scale);

			m_tracks.Add(track);
		}
	}

	// note: relies on m_tracks having been populated by CreateTracksFromLevel beforehand
	private void CreateSpawnPointsFromLevel()
	{
		for(int i = 0; i < m_serverLevel.spawnPoints.Length; i++)
		{			
			LooperServerObject.Level.SpawnPoint serverSpawnPoint = m_serverLevel.spawnPoints[i];
			GameObject newSpawnPoint = Instantiate<GameObject>(m_prefabSpawnPoint);

			SpawnPoint spawnPoint = newSpawnPoint.GetComponent<SpawnPoint>();

			newSpawnPoint.transform.SetParent(m_spawnPointContainer, false);
			
			m_spawnPoints.Add(spawnPoint);

			// Spawn points that no beat references are created hidden but still take their index,
			// so the spawn point indices in beats stay valid.
			bool visible = IsSpawnPointVisible(i);
			spawnPoint.Init(serverSpawnPoint.trackIndex, visible);

			// Places the spawn point along its track at the server's spawn distance, so tracks
			// must already exist.
			Track track = m_tracks[serverSpawnPoint.trackIndex];
			track.PositionSpawnPointAtDistance(spawnPoint, serverSpawnPoint.spawnPosition);
		}
	}

	/// <summary>
	/// Linear search: true if any beat uses this spawn point.
	/// </summary>
	private bool IsSpawnPointVisible(int index)
	{
		for(int i = 0; i < m_serverLevel.beats.Length; i++)
		{
			if(m_serverLevel.beats[i].spawnPointIndex == index)
			{
				return true;
			}
		}

		return false;
	}

	private void CreateEvilBeats()
	{
		for(int i = 0; i < m_serverLevel.spawnPoints.Length; i++)
		{
			LooperServerObject.Level.SpawnPoint serverSpawnPoint = m_serverLevel.spawnPoints[i];

			if (serverSpawnPoint.hasEnemy)
			{
				// m_spawnPoints was filled in server order, so index i here matches server spawn
				// point i.
				SpawnPoint spawnPoint = m_spawnPoints[i];
				Track track = m_tracks[spawnPoint.GetTrackIndex()];
				Ball enemyBall = track.CreateEvilBall(spawnPoint.transform.position, true, m_ballContainer);
				ScaleBallToPlayableArea(enemyBall);
			}
		}
	}

	/// <summary>
	/// Centres the level horizontally and half the vertical margin below the screen centre: on a
	/// 1920-pixel-high screen, 1920 * 0.20 * 0.5 = 192, so screen Y 960 - 192 = 768.
	/// </summary>
	private void MoveDown()
	{
		Vector3 posAdjustment = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f - (Screen.height * LEVEL_TO_EDGE_SPACING_FACTOR_Y * 0.5f), 0.0f));

		posAdjustment.z = 0.0f;

		// Adjust level position
		transform.position = posAdjustment;
	}

	// returns the amount to scale the points by to fit on the screen,
	// and the offset (in the scaled coordinates) to position them centrally on the screen
	private void FindTrackBoundsAndScale(out float scale, out Vector2 offset)
	{
		// Only the start and end points of each path element are considered for the bounds.
		float minX = float.MaxValue;
		float maxX = float.MinValue;
		float minY = float.MaxValue;
		float maxY = float.MinValue;

		for(int i = 0; i < m_serverLevel.tracks.Length; i++)
		{
			LooperServerObject.LevelBezierInfo.BezierCurve serverBezierCurve = m_levelBezierInfo.bezierCurves[i];

			for(int j = 0; j < serverBezierCurve.pathElements.Length; j++)
			{
				LooperServerObject.LevelBezierInfo.PathElement pathElement = serverBezierCurve.pathElements[j];

				if(pathElement.start.x < minX)
				{
					minX = pathElement.start.x;
				}

				if(pathElement.start.x > maxX)
				{
					maxX = pathElement.start.x;
				}


				if(pathElement.start.y < minY)
				{
					minY = pathElement.start.y;
				}

				if(pathElement.start.y > maxY)
				{
					maxY = pathElement.start.y;
				}


				if(pathElement.end.x < minX)
				{
					minX = pathElement.end.x;
				}

				if(pathElement.end.x > maxX)
				{
					maxX = pathElement.end.x;
				}


				if(pathElement.end.y < minY)
				{
					minY = pathElement.end.y;
				}

				if(pathElement.end.y > maxY)
				{
					maxY = pathElement.end.y;
				}
			}
		}

		float marginX = Screen.width * LEVEL_TO_EDGE_SPACING_FACTOR_X;
		float marginY = Screen.height * LEVEL_TO_EDGE_SPACING_FACTOR_Y;
		const float borderZ = 0.0f;

		// These two screen points are the margin-inset corners; their difference is the usable
		// world-space size.
		Vector3 topRight = Camera.main.ScreenToWorldPoint(new Vector3(marginX, marginY, borderZ));
		Vector3 bottomLeft = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width - marginX, Screen.height - marginY, borderZ));

		Vector3 screenSpaceSize = bottomLeft - topRight;

		float xScale = screenSpaceSize.x / (maxX - minX);
		float yScale = screenSpaceSize.y / (maxY - minY);

		// The smaller scale makes the whole level fit both ways: a usable 5 by 8 units and a 100
		// by 100 track span give 0.05 and 0.08, so 0.05 is used.
		if(xScale < yScale)
		{
			scale = xScale;
		}
		else
		{
			scale = yScale;
		}

		// Centre of the bounds multiplied by the scale, so its negation moves the scaled track
		// centre to the origin: bounds 0 to 100 at scale 0.05 give centre 2.5 and offset -2.5.
		Vector2 trackCentre = new Vector2((((maxX - minX) * 0.5f) + minX) * scale, (((maxY - minY) * 0.5f) + minY) * scale);

		offset.x = -trackCentre.x;
		offset.y = -trackCentre.y;
	}

	private void HandleLevelCompleted()
	{
		m_spawnPointContainer.gameObject.SetActive(false);
	}

	private void HandleBallsCollided()
	{
		// Stop listening to collisions after one has been set off
		// Otherwise multiple collisions will register after the one good one and trigger unwanted sfx
		if(!m_gameOver)
		{
			MuteAudioSources();
			LevelManager.Instance.PlayLoseSFX();
			HapticFeedbackManager.MEDIUM_IMPACT_HAPTIC.Trigger();
			m_gameOver = true;
		}
	}

	private void MuteAudioSources()
	{
		// Don't destroy the objects in order to avoid sfx getting cut off
		for(int i = 0; i < m_audioSources.Count; ++i)
		{
			m_audioSources[i].volume = 0;
		}
	}

	/// <summary>
	/// Toggles the music source components; their volumes are left as they are.
	/// </summary>
	public void EnableAudioSources(bool enable)
	{
		for(int i = 0; i < m_audioSources.Count; ++i)
		{
			m_audioSources[i].enabled = enable;
		}
	}

	/// <summary>
	/// True only when game settings list the current level number in levelsToUseVIPTracksOn; any
	/// missing settings object gives false.
	/// </summary>
	private bool CanGiveVIPTrackThisLevel()
	{
		bool give = false;
		int currentLevel = MonoSingleton<LevelManager>.Instance.GetCurrentLevel();
		LooperServerObject.LooperGameSettings gameSettings = LooperGameSettingsManager.Instance.GetGameSettings();

		if(gameSettings != null && gameSettings.looperSubscriptionSettings != null && gameSettings.looperSubscriptionSettings.levelsToUseVIPTracksOn != null)
		{
			int[] allowedLevels = gameSettings.looperSubscriptionSettings.levelsToUseVIPTracksOn;

			for(int i = 0; i < allowedLevels.Length; i++)
			{
				if(allowedLevels[i] == currentLevel)
				{
					give =true;
					break;
				}
			}
		}

		return give;
	}

	private void CreateMusicTracks()
	{
		// If the subscription is enabled player gets unique music from server scriptable object [position of vip track is config]
		// Determines what level this is and gets vip track based of subscription meaning track is fixed to the level
		bool subscribe = MonoSingleton<SubscriptionManager>.Instance.GetSubscriptionEnabled();
		bool hasSub = LooperProducts.HasSubscriptionProduct();
		bool canGiveVIPMusic = CanGiveVIPTrackThisLevel();

		if(subscribe && hasSub == true && canGiveVIPMusic == true)
		{
			List<SoundLayers> vipTracks = MonoSingleton<LevelManager>.Instance.GetVIPAudioVipTracks();
			int currentLevel = MonoSingleton<LevelManager>.Instance.GetCurrentLevel();
			// A level that already got a VIP track this run reuses it; otherwise the saved
			// rotation index picks the next track.
			bool found = s_audioTrackToLevel.ContainsKey(currentLevel);

			if(!found)
			{
				int trackIndex = SaveDataManager.GetInt("VIP_AUDIO_TRACK_INDEX", 0);

				// A VIP track is used only if it has at least one layer per beat; otherwise
				// m_soundLayers stays null and the default music is used.
				if(vipTracks[trackIndex].soundLayers.Length >= m_serverLevel.beats.Length)
				{
					m_soundLayers = vipTracks[trackIndex];

					// The saved rotation index advances only when a VIP track is actually taken.
					++trackIndex;
					trackIndex = vipTracks.WrapIndex(trackIndex);
					SaveDataManager.SetInt("VIP_AUDIO_TRACK_INDEX", trackIndex);

					s_audioTrackToLevel.Add(currentLevel, m_soundLayers);
				}
			}
			else
			{
				SoundLayers s = s_audioTrackToLevel[currentLevel];

				if(s.soundLayers.Length >= m_serverLevel.beats.Length)
				{
					m_soundLayers = s;
				}
			}

		}
		else if(!string.IsNullOrEmpty(m_serverLevel.music))
		{
			string musicName = m_serverLevel.music;
			// The as-cast yields null when the asset is missing or is not a SoundLayers, which
			// leads to the default music below.
			m_soundLayers = Resources.Load(MUSIC_SCRIPTABLE_OBJECTS_DIR + musicName) as SoundLayers;
		}

		if(m_soundLayers == null)
		{
			m_soundLayers = m_defaultSoundLayers;
		}

		if(m_soundLayers != null)
		{
			AudioMixer audioMixer = MonoSingleton<AudioManager>.Instance.GetAudioMixer();
			AudioMixerGroup[] mixerGroup = audioMixer.FindMatchingGroups(MUSIC_GROUP);

			AudioMixerGroup foundGroup = null;

			// Only the first mixer group matching Music is used; with none, the sources keep their
			// default output.
			if(mixerGroup.Length >= 1)
			{
				foundGroup = mixerGroup[0];
			}

			for(int i = 0; i < m_soundLayers.soundLayers.Length; ++i)
			{
				AudioSource source = gameObject.AddComponent<AudioSource>();
				source.clip = m_soundLayers.soundLayers[i];
				source.loop = true;
				// Every layer starts playing silently at the same time so the layers run in step;
				// SetMusicTrack later changes only volumes.
				source.volume = 0.0f;

				source.Play();

				if(foundGroup != null)
				{
					source.outputAudioMixerGroup = foundGroup;
				}

				m_audioSources.Add(source);
			}
		}
	}

	/// <summary>
	/// True only when the SoundLayers asset lists at least one progression entry.
	/// </summary>
	private bool SoundLayerProgressionHasBeenDefined()
	{
		if(m_soundLayers != null)
		{
			return m_soundLayers.soundLayerProgression != null && m_soundLayers.soundLayerProgression.Length > 0;
		}

		return false;
	}

	/// <summary>
	/// Without a progression, beat n makes layer n audible and silences layer n-1, so the layers
	/// replace each other one by one; a beat beyond the layer count leaves the music unchanged.
	/// With a progression, that beat's entry sets the mix.
	/// </summary>
	private void SetMusicTrack(int index)
	{
		if(!SoundLayerProgressionHasBeenDefined())
		{
			// The progression of tracks just goes 1st, 2nd, 3rd etc.
			if(index < m_audioSources.Count)
			{
				m_audioSources[index].volume = m_musicVolume;

				if(index > 0)
				{
					// Turn off the previous one
					m_audioSources[index - 1].volume = 0;
				}
			}
		}
		else
		{
			if(index < m_audioSources.Count)
			{
				SetIndividualMusicTrackVolumes(index);
			}
		}
	}

	/// <summary>
	/// Each progression entry is layer indices joined by '+', and each part must parse as an
	/// integer: "0+2" mutes every source, then sets sources 0 and 2 to the music volume.
	/// </summary>
	private void SetIndividualMusicTrackVolumes(int index)
	{
		if(m_soundLayers != null && (index >= 0) && (index < m_soundLayers.soundLayerProgression.Length))
		{
			string trackProgression = m_soundLayers.soundLayerProgression[index];
			char[] splitter = {'+'};
			string[] soundLayersToUse = trackProgression.Split(splitter);

			// Turn off all music
			for(int i = 0; i < m_soundLayers.soundLayers.Length; i++)
			{
				m_audioSources[i].volume = 0;
			}

			// Turn on individual tracks
			foreach(string layerIndexStr in soundLayersToUse)
			{
				int num = int.Parse(layerIndexStr);
				m_audioSources[num].volume = m_musicVolume;
			}
		}
	}

	/// <summary>
	/// Reapplies the new volume to the mix of the latest spawned ball, at index
	/// m_currentSpawnLocation - 1. Without a progression only that layer gets the volume; before
	/// any spawn the index is -1, so every source is set to 0.
	/// </summary>
	public void SetMusicVolume(float volume)
	{
		m_musicVolume = volume;

		if(SoundLayerProgressionHasBeenDefined())
		{
			if(m_currentSpawnLocation - 1 < m_audioSources.Count)
			{
				SetIndividualMusicTrackVolumes(m_currentSpawnLocation - 1);
			}
		}
		else
		{
			for(int i = 0; i < m_audioSources.Count; ++i)
			{
				m_audioSources[i].volume = (i != m_currentSpawnLocation - 1) ? 0 : m_musicVolume;
			}
		}
	}

	private void SetSpawnPointOn(int index, bool setOn)
	{
		// This is a little odd, but we don't actually flash each spawn point on/off. We flash spawn points based on the sequence they can be spawned in
		int actualSpawnPointIndex = GetSpawnPointIndexFromSequence();
		SpawnPoint spawnPoint = m_spawnPoints[actualSpawnPointIndex];
		spawnPoint.SetOn(setOn);

		if(setOn)
		{
			// Turning a spawn point on also highlights its track image and unhighlights the
			// others.
			int trackIndex = spawnPoint.GetTrackIndex();
			HighlightTrackIndex(trackIndex);
		}
	}

	private void HighlightTrackIndex(int trackIndex)
	{
		for(int i = 0; i < m_renderedTrackImages.Count; ++i)
		{
			var img = m_renderedTrackImages[i];
			img.ShowAsHighlighted(i == trackIndex);
		}
	}

	/// <summary>
	/// Used once the last ball is placed, so every track image is shown highlighted.
	/// </summary>
	private void HighlightAllTracks()
	{
		for (int i = 0; i < m_tracks.Count; i++)
		{
			var img = m_renderedTrackImages[i];
			img.ShowAsHighlighted(true);
		}
	}

	/// <summary>
	/// Maps the current beat to the spawn point it uses; beats can reuse spawn points, and some
	/// spawn points may go unused.
	/// </summary>
	private int GetSpawnPointIndexFromSequence()
	{
		return m_serverLevel.beats[m_currentSpawnLocation].spawnPointIndex;
	}


	/// <summary>
	/// Clears the ghost example balls from every track; Spawn calls this before the first real
	/// ball.
	/// </summary>
	public void RemoveExample()
	{
		for(int i = 0; i < m_tracks.Count; i++)
		{
			m_tracks[i].RemoveExample();
		}
	}

	/// <summary>
	/// Creates one ghost ball per beat at that beat's spawn point, passing the beat index and its
	/// ghostStartTimer, then resets the ball positions on every track.
	/// </summary>
	public void SpawnExample()
	{
		for(int i = 0, count = m_serverLevel.beats.Length; i < count; ++i)
		{
			int index = m_serverLevel.beats[i].spawnPointIndex;
			SpawnPoint spawnPoint = m_spawnPoints[index];
			Track track = m_tracks[spawnPoint.GetTrackIndex()];
			float timeFactor = m_serverLevel.beats[i].ghostStartTimer;

			Ball ball = track.CreateExampleBall(spawnPoint, spawnPoint.transform.position, spawnPoint.GetStartsForward(), m_ballContainer, i, timeFactor);

			ScaleBallToPlayableArea(ball);
		}

		for(int i = 0; i < m_tracks.Count; ++i)
		{
			m_tracks[i].ResetBallPositions();
		}
	}

	/// <summary>
	/// Does nothing after game over or when there are no spawn points. Each call plays the beat's
	/// music layer, turns off the current spawn point, creates the ball, then either lights the
	/// next spawn point or, after the last ball, sends the last-ball event and highlights every
	/// track.
	/// </summary>
	public void Spawn()
	{
		if(m_gameOver || m_spawnPoints.Count <= 0)
		{
			return;
		}

		int levelIndex = MonoSingleton<LevelManager>.Instance.GetCurrentLevel();

		// Helping-hand rewards cut the number of balls the player places: 6 beats with 2 helping
		// hands allow 4 spawns.
		int totalNumBalls = m_serverLevel.beats.Length - VideoRewards.GetHelpingHandCount(levelIndex);

		if(m_currentSpawnLocation < totalNumBalls)
		{
			if(m_currentSpawnLocation == 0)
			{
				RemoveExample();
			}

			int actualSpawnPointIndex = GetSpawnPointIndexFromSequence();
			SpawnPoint spawnPoint = m_spawnPoints[actualSpawnPointIndex];
			Track track = m_tracks[spawnPoint.GetTrackIndex()];

			SetMusicTrack(m_currentSpawnLocation);
			SetSpawnPointOn(m_currentSpawnLocation, false);

			// The ball gets its direction from the spawn point and the beat index as its sequence
			// number.
			Ball ball = track.CreateBall(spawnPoint.transform.position, spawnPoint.GetStartsForward(), m_ballContainer, m_currentSpawnLocation);
			m_balls.Add(ball);

			m_currentSpawnLocation++;

			ScaleBallToPlayableArea(ball);

			if(m_currentSpawnLocation >= totalNumBalls)
			{
				GameEvents.SendLastBallAddedEvent();

				HighlightAllTracks();
			}
			else
			{
				SetSpawnPointOn(m_currentSpawnLocation, true);
			}

			GameEvents.SendBallAddedEvent();
		}
	}

	/// <summary>
	/// Playable width is the world-space screen width minus the X margins, and scale = 0.075 /
	/// (diameter / width): collider radius 0.5 (diameter 1) with a playable width of 4.5 gives
	/// 0.075 * 4.5 = 0.3375.
	/// </summary>
	private void ScaleBallToPlayableArea(Ball ball)
	{
		float ballBounds = ball.GetColliderRadius() * 2.0f;

		float marginX = Screen.width * LEVEL_TO_EDGE_SPACING_FACTOR_X;
		Vector3 topLeft = Camera.main.ScreenToWorldPoint(new Vector3(marginX, 0, 0));
		Vector3 bottomRight = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width - marginX, Screen.height, 0));

		float playableScreenWidth = bottomRight.x - topLeft.x;

		float ballSpriteBoundsToScreenBounds = ballBounds / playableScreenWidth;
		float scale = PLAYABLE_WIDTH_TO_BALL_DIAMETER_SCALE / ballSpriteBoundsToScreenBounds;
		ball.gameObject.transform.localScale = new Vector3(scale, scale, scale);
	}

	/// <summary>
	/// Counts beats, not spawn point objects; returns 0 before Init or when there are no beats.
	/// </summary>
	public int GetNumSpawnPoints()
	{
		return (m_serverLevel == null || m_serverLevel.beats == null) ? 0 : m_serverLevel.beats.Length;
	}

	/// <summary>
	/// With no sound layers m_musicDuration keeps its previous value, which is -1 for a fresh
	/// level; the timer is reset either way.
	/// </summary>
	public void InitBallsPulsing()
	{
		// find the longest track (as recorded in the sound layers scriptable object)
		if(m_soundLayers != null)
		{
			for(int i = 0; i < m_soundLayers.soundLayers.Length; i++)
			{
				float trackLength = m_soundLayers.soundLayers[i].length;
				if(trackLength > m_musicDuration)
				{
					m_musicDuration = trackLength;
				}
			}
		}
		m_musicTimer = 0;
	}

	public void AnimateBalls()
	{
	}

	/// <summary>
	/// Hides or shows the tracks, the balls and the captured track images together; spawn points
	/// are toggled separately by EnableSpawnContainer.
	/// </summary>
	public void EnableTrackAndBalls(bool enable)
	{
		m_trackContainer.gameObject.SetActive(enable);
		m_ballContainer.gameObject.gameObject.SetActive(enable);
		EnableAllRenderedTrackImages(enable);
	}

	public void EnableSpawnContainer(bool enable)
	{
		m_spawnPointContainer.gameObject.SetActive(enable);
	}
}
