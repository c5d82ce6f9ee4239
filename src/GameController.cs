/*
 * Runs the bouncing-ball round: it builds a level of pooled platforms and scrolling tubes around a
 * pole, turns one-finger drags into pole rotation, and tracks score, challenge goals and ball
 * unlocks. _Restart must run first, because its first call goes through _Start, which creates the
 * prefab pools and the platform and tube lists that every other method reads. After that,
 * something outside this class calls _Update each frame. _Update rotates the pole from touch
 * input, updates each platform and scrolls tubes. Platform events (OnLandedOnPlatform, OnSpot,
 * AddToScore, MovePlatforms) move the counters that drive difficulty, challenge completion and the
 * spawning of replacement platforms. Death reports analytics, saves the best score, and then
 * offers a revive or ends the round, while CheckForUnlock queues cosmetic balls that
 * ShowUnlockBall reveals.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameController : MonoBehaviour
{
	[Header("Unlocks")]
	[SerializeField] private GameObject[] unlockViewBalls;
	[SerializeField] private ParticleSystem[] unlockViewParticles;
	[SerializeField] private TextMesh unlockText;
	[SerializeField] private AudioClip unlockSound;

	/// <summary>
	/// Set by ShowUnlockBall to the ball index on display, so other code can find out which ball is
	/// being revealed.
	/// </summary>
	public int currentUnlockingIndex = 0;
	/// <summary>
	/// Queue of ball indices waiting to be revealed. CheckForUnlock appends to it and shows only
	/// the front entry on each call, so later entries wait for a later call.
	/// </summary>
	private List<int> indicesToUnlock = new List<int> ();
	/// <summary>
	/// Snapshots of challengesComplete and bestScore, taken in _Start and at the end of each
	/// CheckForUnlock, so that threshold unlocks fire only when the threshold was crossed since the
	/// last check.
	/// </summary>
	private int lastChallengeCount;
	private int lastHighScore;

	/// <summary>
	/// True when the unlock being shown was triggered with cameFromLevel set.
	/// </summary>
	public bool shouldRelayerAfterEquip;

	/// <summary>
	/// Indexed by levelIndex / 3 capped at 15 in _RestartWithLevel, so it needs 16 entries.
	/// </summary>
	[SerializeField] private string[] challengeOrderStrings;

	private bool bgEnabled;
	private float initialFingerHeight;
	/// <summary>
	/// Percent of the challenge target reached, computed in AddToScore, zeroed in StartRound and
	/// reported by the failure analytics event.
	/// </summary>
	private int completionPercentage;
	/// <summary>
	/// Latched by AddToScore when a target is reached on a level that does not finish at once; the
	/// next AddToScore call then finishes the challenge.
	/// </summary>
	private bool completed;
	/// <summary>
	/// Guards _Start so pools and lists are created once, on the first _Restart.
	/// </summary>
	private bool started;
	private bool inputEnabled;
	private bool roundActive;
	/// <summary>
	/// Limits each round to one revive; OnPlayerDeath checks it and Revive sets it.
	/// </summary>
	private bool revivedOnce;
	private bool shopActive;
	/// <summary>
	/// Per-round tallies, cleared by _Restart and FinishChallenge; AddToScore uses platformCount,
	/// dotHitCount and shooterHitCount as challenge scores.
	/// </summary>
	private long platformCount;
	private long dotCount;
	private long dotHitCount;
	private long shooterCount;
	private long shooterHitCount;
	private long movingCount;
	private long lastType;
	private long missedType;
	private float roundStartTime;
	/// <summary>
	/// Counts platforms spawned since the last _Restart. While it is zero the next platform is
	/// forced to 270 degrees; it is also compared with totalDistance for the never-reached flags.
	/// </summary>
	private int platformsSpawnedThisLevel;

	[Header("Platform Scale")]
	[SerializeField] private float startPlatformScale;
	[SerializeField] private float minPlatformScale;
	[SerializeField] private float platformScaleDelta;
	[SerializeField] private int platformScaleDownCount;
	private float currentPlatformScale;
	private int platformScaleDownCounter;

	[Header("Platform Speed")]
	[SerializeField] private float startPlatformSpeed;
	[SerializeField] private float minPlatformSpeed;
	[SerializeField] private float platformSpeedDelta;
	[SerializeField] private int platformSpeedCount;
	public float currentPlatformSpeed;
	private int platformSpeedCounter;

	[Header("Platform Angle Range")]
	[SerializeField] private float startAngleRange;
	[SerializeField] private float maxAngleRange;
	[SerializeField] private float angleRangeDelta;
	[SerializeField] private int platformAngleRangeCount;
	private float currentAngleRange;
	private int platformAngleRangeCounter;

	[Header("Shooter")]
	[SerializeField] private int shooterInterval;
	private int shooterCounter;
	private int currentShooterInterval;

	[Header("Marketing")]
	[SerializeField] private Transform fingerTransform;
	[SerializeField] private SpriteRenderer backgroundSprite;
	[SerializeField] private InputField backgroundInput;

	[Header("Procedural")]
	private int starCounter;
	private int spotCounter;
	private int movingCounter;
	/// <summary>
	/// The progression index grows on consecutive scoring and sets the score delta (index + 1). The
	/// height index follows it but is capped at 8 and sets each platform's vertical scale as 0.15 +
	/// 0.05 × index.
	/// </summary>
	private int platformProgressionIndex;
	private int platformHeightIndex;
	private int score;

	[SerializeField] private AudioSource clipPlayer;
	[SerializeField] private AudioClip popSound;
	[SerializeField] private AudioClip levelSound;
	/// <summary>
	/// Each pitch index raises the pitch by this step, for example index 3 with step 0.05 gives
	/// 1.15.
	/// </summary>
	[SerializeField] private float platformPitchStep;
	
	/// <summary>
	/// Without a touch, the rotation velocity is multiplied by rotationDampening each frame. A drag
	/// across a full screen width turns the pole revolutionsToScreenWidths × 360 degrees, and any
	/// single step is clamped to maxRotationSpeedInDegrees.
	/// </summary>
	[SerializeField] private float rotationDampening;
    [SerializeField] private float revolutionsToScreenWidths;
    [SerializeField] private float maxRotationSpeedInDegrees;
    [SerializeField] private float rotationVelocityScalar;
    private Vector2 oldTouchPosition;
    private float rotationVelocity;
    private float m_rotationValue;
    /// <summary>
    /// Reused rotation vector; RotateBy writes only its z.
    /// </summary>
    private Vector3 deltaRotation;
    private bool touchDown;

    [Header("Controllers")]
	[SerializeField] private AppController appController;
	[SerializeField] private MenuController menuController;
	[SerializeField] private ChallengesController challengesController;
	[SerializeField] private ShopController shopController;
    [SerializeField] private Transform poleRotator;
    [SerializeField] private PlayerController player;
    [SerializeField] private CameraRig cameraRig;
    
    /// <summary>
    /// ShootBalls cycles platformColorIndex through 0 to platformColorCount − 1 and indexes
    /// platformColorRemap with it, so the remap needs at least this many entries.
    /// </summary>
    [SerializeField] private int platformColorCount;
    private int platformColorIndex;
    public int[] platformColorRemap;
    
    [SerializeField] private GameObject ballPrefab;
    [SerializeField] private GameObject[] _prefabs;
    /// <summary>
    /// Keyed by each prefab's GameObject name, so _prefabs needs an object named "p_reg". Two
    /// prefabs with the same name would make Dictionary.Add throw in _Start.
    /// </summary>
    private Dictionary<string, GameObject> prefabs = null;
    /// <summary>
    /// Z distance between neighbouring platforms, used both when spawning and when MovePlatforms
    /// re-spaces them.
    /// </summary>
    [SerializeField] private float platformZSeparation;
    [SerializeField] private int initialPlatformCount;
	[SerializeField] private float firstPlatZPos;

	/// <summary>
	/// Each new platform angle is the previous one plus a random offset within ±currentAngleRange /
	/// 2, so the platforms form a random walk around the pole.
	/// </summary>
	private float lastPlatformAngle = 0f;
    /// <summary>
    /// Kept in spawn order, nearest platform first; MovePlatforms and the recycling scans rely on
    /// index order matching z order.
    /// </summary>
    private List<PlatformController> spawnedPlatforms;
    private List<PlatformController> platformsToRemove;
    private PlatformController lastSpawnedPlatform;

    /// <summary>
    /// True when no touch position has been recorded yet, so the next touch only records its
    /// position instead of rotating.
    /// </summary>
    private bool oldTouchNull = true;

    [Header("Tubes")]
	[SerializeField] private GameObject tubePrefab;
	/// <summary>
	/// Tubes are spaced tubeLength apart and move tubeSpeed per _Update call, not scaled by frame
	/// time; tubeCount tubes are kept alive.
	/// </summary>
	[SerializeField] private float tubeLength;
	[SerializeField] private float tubeSpeed;
	[SerializeField] private int tubeCount;

    // Using the GameObject classic instead of Transform so we can pool.
    // Can pool only GameObjects.
    private List<GameObject> spawnedTubes;
    private List<GameObject> tubesToRemove;
    /// <summary>
    /// The most recently spawned tube, the anchor for the next tube's z; null after _Restart, so
    /// the next tube starts at z 0.
    /// </summary>
    private GameObject lastSpawnedTube;

	/// <summary>
	/// Resets the round and rebuilds the level. withLevel skips the unlock check, orderString picks
	/// the color remap, finishedLevel skips the camera pan down, and cameFromLevel is passed to the
	/// unlock display and keeps input disabled.
	/// </summary>
	public void _Restart(bool withLevel, string orderString, bool finishedLevel, bool interstitialDuringChallenge, bool cameFromLevel)
	{
		appController.UpdateDayTimer();
		appController.UpdateFirebaseTimer();

		platformCount = 0;
		dotCount = 0;
		dotHitCount = 0;
		shooterCount = 0;
		shooterHitCount = 0;
		movingCount = 0;
		lastType = 0;
		missedType = 0;
		completed = false;
		
		var oldTubeColorIndex = -1;
		if (!challengesController.GetChallengeActive())
		{
			// If we're NOT in a challenge, it's game over, reset the tube color.
			oldTubeColorIndex = challengesController.ResetTubeColor();
		}
		
		platformColorRemap = menuController.GetColorOrder(orderString);
		// The pools and lists recycled below exist only after _Start, so this must run before the
		// recycling loops.
		if (!started) _Start();
		platformsSpawnedThisLevel = 0;
		platformProgressionIndex = 0;
		platformHeightIndex = 0;
		score = 0;
		menuController.UpdateStarText();
		platformColorIndex = 0;
		
		// Recycle all prefabs back into the pools.
		var platCount = spawnedPlatforms.Count;
		for (var i = 0; i < platCount; ++i) spawnedPlatforms[i]._Recycle();
		spawnedPlatforms.Clear();
		platformsToRemove.Clear();
		
		var spawnedTubeCount = spawnedTubes.Count;
		for (var i = 0; i < spawnedTubeCount; ++i) spawnedTubes[i].Recycle();
		spawnedTubes.Clear();
		tubesToRemove.Clear();
		
		lastSpawnedPlatform = null;
		lastSpawnedTube = null;

		currentPlatformScale = startPlatformScale;
		platformScaleDownCounter = platformScaleDownCount;
		currentAngleRange = startAngleRange;
		platformAngleRangeCounter = platformAngleRangeCount;
		// Random.Range with int arguments excludes the maximum, so the first moving platform comes
		// after 40 to 59 spawns and the first shooter after shooterInterval plus 0 to 9.
		movingCounter = 40 + Random.Range(0, 20);
		shooterCounter = shooterInterval + Random.Range(0, 10);

		// Per-level tuning runs before currentShooterInterval and currentPlatformSpeed are copied
		// below, so overrides of the counters and start speed take effect in this restart. A case
		// with currentAngleRange = 0f starts with every platform at 270 degrees until
		// SpawnPlatform widens the range.
		var level = challengesController.GetCurrentLevel();
		switch (level)
		{
			case -1: // level endless, blind
				shooterInterval = 20;
				startPlatformSpeed = 0.25f;
				minPlatformSpeed = 0.18f;
				break;
			case 2:
				break;
			case 3:
				break;
			case 5:
				break;
			case 6:
				movingCounter = 10;
				break;
			case 7:
				break;
			case 11:
				break;

			case 13:
				currentAngleRange = startAngleRange * 3f;
				break;
			case 14:
				movingCounter = 10;
				break;
			case 16:
				break;

			case 21:
				break;
			case 29:
				break;
			case 31:
				currentAngleRange = 0f;
				shooterCounter = 5;
				startPlatformSpeed = 0.18f;
				minPlatformSpeed = 0.18f;
				break;
			case 32:
				shooterCounter = 2;
				break;
			
			case 35:
				currentAngleRange = 0f;
				movingCounter = 15;
				break;
			case 36:
				currentAngleRange = 0f;
				break;

			case 42:
				startPlatformSpeed = 0.2f;
				minPlatformSpeed = 0.18f;
				break;
			case 44:
				currentAngleRange = startAngleRange * 3f;
				break;
			
			case 46:
				movingCounter = 10;
				break;

			case 49:
				currentAngleRange = 0f;
				shooterCounter = 5;
				startPlatformSpeed = 0.18f;
				minPlatformSpeed = 0.18f;
				break;

			case 4:
				shooterCounter = 10;
				break;
			case 8:
				shooterCounter = 10;
				break;
			case 22:
				shooterCounter = 5;
				break;
			case 30:
				shooterCounter = 15;
				break;

			case 34:
				movingCounter = 10;
				shooterCounter = 10;
				break;
			case 39:
				movingCounter = 5;
				shooterCounter = 10;
				break;

			case 45:
				shooterCounter = 15;
				break;
			case 48:
				shooterCounter = 10;
				currentAngleRange = startAngleRange * 3f;
				break;

			case 0:
				break;
			case 9:
				currentAngleRange = startAngleRange * 1.5f;
				break;
			case 12:
				startPlatformSpeed = 0.2f;
				minPlatformSpeed = 0.18f;
				break;
			
			case 17:
				startPlatformSpeed = 0.5f;
				minPlatformSpeed = 0.18f;
				break;
			case 18:
				startPlatformSpeed = 0.18f;
				minPlatformSpeed = 0.18f;
				break;
			case 20:
				movingCounter = 5;
				break;

			case 23:
				currentAngleRange = startAngleRange * 2f;
				startPlatformSpeed = 0.23f;
				minPlatformSpeed = 0.18f;
				break;
			case 26:
				currentAngleRange = startAngleRange * 3f;
				startPlatformSpeed = 0.23f;
				minPlatformSpeed = 0.18f;
				break;

			case 33:
				currentAngleRange = startAngleRange * 2f;
				startPlatformSpeed = 0.2f;
				minPlatformSpeed = 0.18f;
				break;
			
			case 38:
				currentAngleRange = startAngleRange * 4f;
				break;
			case 40:
				currentAngleRange = startAngleRange * 4f;
				movingCounter = 10;
				break;
			case 41:
				currentAngleRange = startAngleRange * 5f;
				movingCounter = 5;
				break;

			case 43:
				currentAngleRange = 0f;
				movingCounter = 2;
				break;
			
			case 1:
				break;
			case 10:
				currentAngleRange = startAngleRange * 1.5f;
				break;
			case 15:
				currentAngleRange = startAngleRange * 3f;
				break;
			case 19:
				currentAngleRange = startAngleRange * 2f;
				break;
			
			case 24:
				break;
			case 25:
				movingCounter = 5;
				break;
			case 27:
				movingCounter = 2;
				break;
			case 28:
				movingCounter = 2;
				break;

			case 37:
				currentAngleRange = 0f;
				startPlatformSpeed = 0.5f;
				minPlatformSpeed = 0.18f;
				movingCounter = 2;
				break;

			case 47:
				startPlatformSpeed = 0.5f;
				minPlatformSpeed = 0.18f;
				movingCounter = 2;
				break;
		}
		// Records the shooter gap chosen for this level, after any per-level override.
		currentShooterInterval = shooterCounter;

		// The first star comes after 20 to 34 spawns and the first spot after 5 to 14.
		starCounter = 20 + Random.Range(0, 15);
		spotCounter = 5 + Random.Range(0, 10);

		currentPlatformSpeed = startPlatformSpeed;
		platformSpeedCounter = platformSpeedCount;

		// Spawn Tubes.
		for (var i = 0; i < tubeCount; ++i)
		{
			SpawnNextTube();
		}

		// Spawn Platforms.
		var neutralPlatPrefabName = "p_reg";
		var firstPlatform = SpawnPlatform(neutralPlatPrefabName, firstPlatZPos);
		for (var i = 1; i < initialPlatformCount; ++i)
		{
			SpawnNextPlatform();
		}

		player._Restart();
		// Set after the level switch so the player's jump timing matches any per-level start
		// speed.
		player.SetJumpDuration(currentPlatformSpeed);

		SetPoleRotation(0f);
		deltaRotation = Vector3.zero;

		// Unlocks are only checked on a plain restart, not when starting a level, and only that
		// path resets totalDistance.
		var unlocked = false;
		if (!withLevel)
		{
			unlocked = CheckForUnlock(cameFromLevel);
			menuController.totalDistance = 0;
		}

		if (!finishedLevel) cameraRig.PanDown();

		roundActive = false;
		revivedOnce = false;

		// Input comes back after the default delay unless an unlock reveal has taken over the
		// screen or the restart came from a level.
		if (!unlocked && !cameFromLevel) StartCoroutine(WaitThenEnableInput());
	}

	/// <summary>
	/// The argument to StartCoroutine is read before RemoveAt runs, so the requested index is shown
	/// even though it is removed from the queue at once; instant skips the half-second wait.
	/// </summary>
	public void UnlockNowAtIndex(int ballIndex)
	{
		indicesToUnlock.Insert(0, ballIndex);
		StartCoroutine(ShowUnlockBall(indicesToUnlock[0], true, false));
		indicesToUnlock.RemoveAt(0);
	}

	/// <summary>
	/// Challenge and high-score unlocks fire only when the count crossed a threshold since the last
	/// snapshot. For example, a snapshot of 4 and a count of 6 queue ball 12. The day, revive and
	/// games-played unlocks check ballCompletions instead, so they queue again on each call until
	/// completed.
	/// </summary>
	public bool CheckForUnlock(bool cameFromLevel)
	{
		// Challenges
		if (appController.challengesComplete > lastChallengeCount)
		{
			if (lastChallengeCount < 5 && appController.challengesComplete >= 5) indicesToUnlock.Add(12);
			if (lastChallengeCount < 25 && appController.challengesComplete >= 25) indicesToUnlock.Add(13);
			if (lastChallengeCount < 50 && appController.challengesComplete >= 50) indicesToUnlock.Add(14);
		}

		if (appController.bestScore > lastHighScore)
		{
			if (lastHighScore < 500 && appController.bestScore >= 500) indicesToUnlock.Add(6);
			if (lastHighScore < 1000 && appController.bestScore >= 1000) indicesToUnlock.Add(7);
			if (lastHighScore < 5000 && appController.bestScore >= 5000) indicesToUnlock.Add(8);
		}

		if (appController.daysInARow >= 2 && !appController.ballCompletions[9]) indicesToUnlock.Add(9);
		if (appController.daysInARow >= 5 && !appController.ballCompletions[10]) indicesToUnlock.Add(10);
		if (appController.daysInARow >= 10 && !appController.ballCompletions[11]) indicesToUnlock.Add(11);
		if (appController.lifetimeTotalRevivesUsed >= 5 && !appController.ballCompletions[15]) indicesToUnlock.Add(15);
		if (appController.lifetimeTotalRevivesUsed >= 10 && !appController.ballCompletions[16]) indicesToUnlock.Add(16);
		if (appController.lifetimeTotalRevivesUsed >= 25 && !appController.ballCompletions[17]) indicesToUnlock.Add(17);

		if (appController.lifetimeTotalGamesPlayed >= 3 && !appController.ballCompletions[2]) indicesToUnlock.Add(2);
		if (appController.lifetimeTotalGamesPlayed >= 50 && !appController.ballCompletions[3]) indicesToUnlock.Add(3);
		if (appController.lifetimeTotalGamesPlayed >= 250 && !appController.ballCompletions[4]) indicesToUnlock.Add(4);
		if (appController.lifetimeTotalGamesPlayed >= 500 && !appController.ballCompletions[5]) indicesToUnlock.Add(5);

		// At most one ball is revealed per call. ShowUnlockBall marks it completed before its
		// first yield, so RemoveAll below drops it and leaves the others queued.
		var willUnlock = indicesToUnlock.Count > 0;
		if (indicesToUnlock.Count > 0)
		{
			StartCoroutine(ShowUnlockBall(indicesToUnlock[0], false, cameFromLevel));
			// The shown ball is unlocked now; a copy of it queued again while it waited goes too.
			indicesToUnlock.RemoveAll(i => appController.ballCompletions[i]);
		}

		// Snapshots are updated even when nothing unlocked, so the same crossing never queues
		// twice.
		lastChallengeCount = appController.challengesComplete;
		lastHighScore = appController.bestScore;

		return willUnlock;
	}

	/// <summary>
	/// Marks and saves the ball as completed before any yield, which CheckForUnlock relies on. It
	/// then hides the pole and player, waits 0.5 s unless instant, shows the text, and 0.1 s later
	/// shows only the ball at index.
	/// </summary>
	IEnumerator ShowUnlockBall(int index, bool instant, bool cameFromLevel)
	{
		appController.ballCompletions[index] = true;
		appController.SaveBallCompletions(index);

		if (cameFromLevel)
		{
			shouldRelayerAfterEquip = true;
		}
		else
		{
			shouldRelayerAfterEquip = false;
		}

		// Refreshes the shop after the save so the ball appears unlocked there.
		shopController.UpdateAll();

		currentUnlockingIndex = index; 
		poleRotator.gameObject.SetActive(false);
		player.gameObject.SetActive(false);
		menuController.ShowUnlockBall();

		if (!instant)
		{
			yield return new WaitForSeconds(0.5f);
		}


		unlockText.transform.parent.gameObject.SetActive(true);
		unlockText.gameObject.GetComponent<Animation>().Play("3d-text-pop");

		yield return new WaitForSeconds(0.1f);

		for (int i = 0; i < 18; i++)
		{
			bool isCurrent = i == index;
			unlockViewBalls[i].SetActive(isCurrent);
		}

		unlockViewBalls[0].transform.parent.gameObject.GetComponent<Animation>().Play("view-ball-pop");

		for (int i = 0; i < unlockViewParticles.Length; i++)
		{
			unlockViewParticles[i].Play();
		}

		PlaySound(clipPlayer, unlockSound, 0);

	}

	/// <summary>
	/// Undoes ShowUnlockBall: it re-enables the shop and challenge panels, hides all 18 preview
	/// balls and the text, and shows the pole and player again.
	/// </summary>
	public void HideUnlockBall()
	{
		// Make things hittable again.
		shopController.SetInteractable(true);
		shopController.SetOut(false);
		
		challengesController.SetInteractable(true);
		challengesController.SetOut(false);
		
		for (int i = 0; i < 18; i++)
		{
			unlockViewBalls[i].SetActive(false);
		}

		unlockText.transform.parent.gameObject.SetActive(false);
		poleRotator.gameObject.SetActive(true);
		player.gameObject.SetActive(true);
	}

	public void RestartWithLevel(int levelIndex, bool challengeRestart)
	{
		StartCoroutine(_RestartWithLevel(levelIndex, challengeRestart));
	}
	
	/// <summary>
	/// When not restarting a challenge, it plays the frost transition and waits 0.3 s first. The
	/// color order comes from every third level, for example levelIndex 7 gives theme 2, and 49
	/// gives 16, which is capped to 15.
	/// </summary>
	IEnumerator _RestartWithLevel(int levelIndex, bool challengeRestart)
	{
		if (!challengeRestart) 
		{
			menuController.StartFrostToLevel();
			yield return new WaitForSeconds(0.3f);
		}
		
		StartCoroutine(challengesController.AfterStartButton(challengeRestart));
		menuController.FrostToLevel();
		
		var themeIndex = levelIndex / 3;
		if (themeIndex > 15) themeIndex = 15;

		var orderString = challengeOrderStrings[themeIndex];

		_Restart(true, orderString, false, false, false);
	}

	/// <summary>
	/// A round can start this way only when none is running and no challenge is active; challenges
	/// start through StartLevelRound instead.
	/// </summary>
	public bool TryStartRound()
	{
		if (!roundActive && !challengesController.GetChallengeActive())
		{
			StartRound();
			return true;
		}
		return false;
	}

	public void StartLevelRound()
	{
		StartRound();
	}

	/// <summary>
	/// Schedules the start button and the input flag to come on after the same delay t.
	/// </summary>
	public IEnumerator WaitThenEnableInput(float t = 0.5f)
	{
		StartCoroutine(menuController.WaitThenEnableStartButton(t));
		yield return new WaitForSeconds(t);
		SetInputEnabled(true);
	}

	/// <summary>
	/// Pausing the player and disabling input keeps the round frozen while the shop covers the
	/// pole.
	/// </summary>
	public void HideForShop()
	{
		poleRotator.gameObject.SetActive(false);
		player.Pause();
		shopActive = true;
		SetInputEnabled(false);
	}

	/// <summary>
	/// A ballIndex of -1 keeps the current ball and only unpauses.
	/// </summary>
	public void Show(int ballIndex)
	{
		if (ballIndex != -1)
		{
			player.SwitchBall(ballIndex);
		}
		player.Resume();
		poleRotator.gameObject.SetActive(true);
		shopActive = false;
		SetInputEnabled(true);
	}

	public void GetMaterialValuesForBall(int ballIndex, ref float metallic, ref float smoothness)
	{
		player.GetMaterialValuesForBall(ballIndex, ref metallic, ref smoothness);
	}

	/// <summary>
	/// Called from outside each frame. Input is read first, then every platform updates; null
	/// entries are skipped because the comment above says death can destroy them.
	/// </summary>
	public void _Update()
	{
		if (inputEnabled) CheckInput();

	    var platCount = spawnedPlatforms.Count;
	    for (var i = 0; i < platCount; ++i)
		{
		    // PlatformController may be obliterated because of death.
            if(spawnedPlatforms[i] != null) spawnedPlatforms[i]._Update();
		}

		// Tubes scroll only during a round. They are parented to poleRotator, so resetting their
		// world rotation to identity each frame keeps them from turning with the pole.
		if (roundActive)
		{
		    // GameObject may be obliterated because of death.
		    var spawnedTubeCount = spawnedTubes.Count;
		    for (var i = 0; i < spawnedTubeCount; ++i)
		    {
		        if(i >= spawnedTubes.Count || spawnedTubes[i] == null) continue;

				var localPos = spawnedTubes[i].transform.localPosition;
				localPos.z -= tubeSpeed;
		        spawnedTubes[i].transform.localPosition = localPos;
				spawnedTubes[i].transform.rotation = Quaternion.identity;
		    }

			// Check if the spawned tubes are going out of the deadzone.
			// Recycle them if they are and replace with fresh tube.
			var removeZThreshold = -30f;
			// The list is in spawn order, so the scan stops at the first tube still inside the
			// threshold, and only the leading run of tubes past z −30 is collected.
			for (int i = 0; i < spawnedTubes.Count; i++)
			{
				if (spawnedTubes[i].transform.position.z < removeZThreshold) tubesToRemove.Add(spawnedTubes[i]);
				else break;
			}

			var toRemoveCount = tubesToRemove.Count;
			for (var i = 0; i < toRemoveCount; ++i)
			{
				tubesToRemove[i].Recycle();
				spawnedTubes.Remove(tubesToRemove[i]);
			}
			
			tubesToRemove.Clear();

			// One new tube is spawned per recycled tube, so tubeCount stays constant; for example,
			// two tubes past the threshold give two new tubes after lastSpawnedTube.
			for(int i = 0; i < toRemoveCount; ++i)
			{
				SpawnNextTube();
			}			
		}
	}

	public void OnFingerEnabled(bool value)
	{
		fingerTransform.gameObject.SetActive(value);
	}

	/// <summary>
	/// The height is an offset from the y captured in _Start, not an absolute position.
	/// </summary>
	public void OnFingerHeight(float height)
	{
		var pos = fingerTransform.localPosition;
		pos.y = initialFingerHeight + height;
		fingerTransform.localPosition = pos;
	}

	/// <summary>
	/// Tube meshes are hidden while the background is shown; SpawnTube reads bgEnabled so new tubes
	/// match.
	/// </summary>
	public void OnBackgroundEnabled(bool value)
	{
		backgroundSprite.gameObject.SetActive(value);
		for (int i = 0; i < spawnedTubes.Count; i++)
		{
			spawnedTubes[i].GetComponentInChildren<MeshRenderer>().enabled = !value;
		}
		bgEnabled = value;
	}

	public void LoadBackground()
	{
		var url = backgroundInput.text;
		StartCoroutine(RetrieveBackground(url));
	}

	/// <summary>
	/// Fetches the URL with WWW, loads the image into a 2048 × 2048 RGBA texture, and builds a
	/// sprite over that square with a centred pivot.
	/// </summary>
	IEnumerator RetrieveBackground(string url)
	{
		var texSize = 2048;
		Texture2D tex = new Texture2D(texSize, texSize, TextureFormat.RGBA32, false);
		
		using (WWW www = new WWW(url))
		{
		    yield return www;
		    www.LoadImageIntoTexture(tex);

		    backgroundSprite.sprite = Sprite.Create(tex, new Rect(0f, 0f, texSize, texSize), Vector2.one * 0.5f);
		}
	}

	public bool GetInputEnabled()
	{
		return inputEnabled;
	}

	public void SetInputEnabled(bool value)
	{
		inputEnabled = value;
	}

	/// <summary>
	/// Analytics are sent only with consent. The tallies are cleared and input is stopped at once,
	/// the game is counted as played, then the menu shows the finish after 0.2 s and returns after
	/// another 0.7 s.
	/// </summary>
	public IEnumerator FinishChallenge(int levelIndex)
	{
		if (appController.gdprOptIn) 
		{
			Debug.Log("GA CHALLENGE FINISH: " + score);
			var targetProgress = 1;
			GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "chal", levelIndex.ToString(), targetProgress.ToString());
		}
			
		platformCount = 0;
		dotCount = 0;
		dotHitCount = 0;
		shooterCount = 0;
		shooterHitCount = 0;
		movingCount = 0;
		lastType = 0;
		missedType = 0;
		
		SetInputEnabled(false);
		oldTouchNull = true;
		oldTouchPosition = Vector2.zero;
		rotationVelocity = 0f;
		roundActive = false;
		
		appController.lifetimeTotalGamesPlayed++;
		appController.SaveLifetimeTotalGamesPlayed();

		PlaySound(clipPlayer, levelSound, 0);

		if (appController.vibrationEnabled) Handheld.Vibrate();

        player.Confetti();

        yield return new WaitForSeconds(0.2f);
        
        menuController.ShowFinishChallenge();

        yield return new WaitForSeconds(0.7f);

        menuController.FinishChallengeBackToMenu();
    }

	/// <summary>
	/// Reports fail or score analytics with consent, stops input and coasting, and saves the best
	/// score before the 0.3 s pause.
	/// </summary>
	public IEnumerator OnPlayerDeath()
	{
		if (appController.gdprOptIn) 
		{
			if (challengesController.challengeActive) {
				Debug.Log("GA CHALLENGE FAIL: " + score);
				GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(
					GameAnalyticsSDK.GAProgressionStatus.Fail,
					"chal",
					challengesController.GetCurrentLevel().ToString(),
					completionPercentage.ToString());
			} else {
				Debug.Log("GA SCORE: " + score);
				GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(
					GameAnalyticsSDK.GAProgressionStatus.Complete, 
					"game", 
					score);
			}
		}

		appController.gamesPlayedThisSession++;
		
		appController.UpdateAdTimer();

		cameraRig.Shake();
		if (appController.vibrationEnabled) Handheld.Vibrate();
		
		SetInputEnabled(false);
		oldTouchNull = true;
		oldTouchPosition = Vector2.zero;
		rotationVelocity = 0f;
		roundActive = false;
		
		var hasNewBest = UpdateBest();
		
		yield return new WaitForSeconds(0.3f);
		
		// Outside a challenge, a score under 20 ends the round at once; inside a challenge this
		// floor does not apply.
		var belowScoreThreshold = challengesController.GetChallengeActive() ? false : score < 20;
		
		// A revive is offered only once per round and only when a rewarded ad is ready; for
		// example, dying again after a revive always ends the round.
		if (revivedOnce || belowScoreThreshold || !appController.GetRewardedAdReady())
		{
			yield return new WaitForSeconds(0.1f);
			menuController.ImmediateEndRound();
		}
		else
		{
			menuController.ShowRevive(hasNewBest, revivedOnce);
		}
	}

	public void OnStar()
	{
		appController.coinCount++;
		menuController.UpdateStarText();
	}

	public void OnShooter()
	{
		shooterHitCount++;
	}

	/// <summary>
	/// The platform grows one more height step per spot hit until the height index reaches the cap
	/// of 8.
	/// </summary>
	public void OnSpot(bool hadSpot, bool wasMoving, bool hadShooter)
	{
		dotHitCount++;
		
		if (platformHeightIndex < 8)
		{
			StartCoroutine(GrowAllPlatforms());
		}

		if(appController.vibrationEnabled)
			Native.HapticFeedback(4);
	}

	/// <summary>
	/// Animates from the current height scale to the next one with a 1.2× overshoot over 0.2 s,
	/// then settles over 0.1 s. For example, height index 2 goes 0.25 to 0.36, then settles at
	/// 0.30. The height index is read at the start, so later changes do not affect a running
	/// animation.
	/// </summary>
	private IEnumerator GrowAllPlatforms()
	{
		float initialScale = 0.15f;
		float scaleDelta = 0.05f;
		var startScale = initialScale + platformHeightIndex * scaleDelta;
		var stopScale = initialScale + (platformHeightIndex + 1) * scaleDelta;

		var overshoot = 1.2f;

		var dur = 0.2f;
		var time = 0f;
		
		while (time < dur)
		{
			time += Time.deltaTime;
			var perc = Tools.Juice(time / dur, Tools.Flavor.COS);
			var lerpScale = Mathf.Lerp(startScale, stopScale * overshoot, perc);
			
			var platCount = spawnedPlatforms.Count;
			for (var i = 0; i < platCount; ++i)
			{
				spawnedPlatforms[i].SetVerticalScale(lerpScale);
			}

			yield return new WaitForEndOfFrame();
		}

		dur = 0.1f;
		time = 0f;
		while (time < dur)
		{
			time += Time.deltaTime;
			var perc = Tools.Juice(time / dur, Tools.Flavor.SIN);
			var lerpScale = Mathf.Lerp(stopScale * overshoot, stopScale, perc);
			
			var platCount = spawnedPlatforms.Count;
			for (var i = 0; i < platCount; ++i)
			{
				spawnedPlatforms[i].SetVerticalScale(lerpScale);
			}

			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// The height index is zeroed at once, so platforms spawned during the 0.3 s shrink already get
	/// the base scale. The final loop sets exactly 0.15, because the last animated frame may stop
	/// short of it.
	/// </summary>
	private IEnumerator ShrinkAllPlatforms()
	{
		float initialScale = 0.15f;
		float scaleDelta = 0.05f;
		var startScale = initialScale + platformHeightIndex * scaleDelta;
		var stopScale = initialScale;

		platformHeightIndex = 0;

		var dur = 0.3f;
		var time = 0f;
		
		while (time < dur)
		{
			time += Time.deltaTime;
			var perc = Tools.Juice(time / dur, Tools.Flavor.SMOOTH);
			var lerpScale = Mathf.Lerp(startScale, stopScale, perc);
			
			var platCount = spawnedPlatforms.Count;
			for (var i = 0; i < platCount; ++i)
			{
				spawnedPlatforms[i].SetVerticalScale(lerpScale);
			}

			yield return new WaitForEndOfFrame();
		}

		var platCount_ = spawnedPlatforms.Count;
		for (var i = 0; i < platCount_; ++i)
		{
			spawnedPlatforms[i].SetVerticalScale(stopScale);
		}
	}

	/// <summary>
	/// Encodes static as 0 to 2 and moving as 3 to 5, with a spot taking precedence over a shooter;
	/// for example, a moving platform with a spot gives 4.
	/// </summary>
	long GetPlatformType(bool hadSpot, bool wasMoving, bool hadShooter)
	{
		// Static.
		long type = 0;
		if (!wasMoving)
		{
			type = 0;
			if (hadSpot) type = 1;
			else if (hadShooter) type = 2;
		}
		// Moving.
		else
		{
			type = 3;
			if (hadSpot) type = 4;
			else if (hadShooter) type = 5;
		}
		return type;
	}

	/// <summary>
	/// Every platformSpeedCount landings, the jump duration drops by platformSpeedDelta down to the
	/// minimum and is pushed to the player; for example, with a count of 10 it changes on landings
	/// 10, 20 and so on.
	/// </summary>
	void CompletedPlatform(bool hadSpot, bool wasMoving, bool hadShooter)
	{
		platformCount++;
		if (hadSpot) dotCount++;
		if (wasMoving) movingCount++;
		if (hadShooter) shooterCount++;
		lastType = GetPlatformType(hadSpot, wasMoving, hadShooter);

		platformSpeedCounter--;
		if (platformSpeedCounter == 0)
		{
			currentPlatformSpeed -= platformSpeedDelta;
			if (currentPlatformSpeed < minPlatformSpeed) currentPlatformSpeed = minPlatformSpeed;
			player.SetJumpDuration(currentPlatformSpeed);
			platformSpeedCounter = platformSpeedCount;
		}
		
		menuController.SetProgressPerc((int)platformCount);
	}

	public void OnLandedOnPlatform(bool hadSpot, bool wasMoving, bool hadShooter)
	{
		if(appController.vibrationEnabled)
			Native.HapticFeedback(1);
		
		CompletedPlatform(hadSpot, wasMoving, hadShooter);
	}

	/// <summary>
	/// Adds delta, then measures progress against the level target. The first switch sets the
	/// target, and a level with no case, such as −1, keeps −1. The second switch picks what counts:
	/// raw score, dots hit, shooters hit or platforms landed. Returns true only on the call that
	/// finishes the challenge.
	/// </summary>
	public bool AddToScore(int delta)
	{
		score += delta;
		
		var beatBestScore = score > appController.bestScore;
		var level = challengesController.GetCurrentLevel();
		
		var scoreToBeat = -1;
		var trueScore = score;

		var isShooterLevel = false;
		var considerPlatformCount = false;

		switch (level)
		{
			case 0:
				scoreToBeat = 10;
				break;
			case 1:
				scoreToBeat = 5;
				break;
			case 2:
				scoreToBeat = 50;
				break;
			case 3:
				scoreToBeat = 10;
				break;
			
			case 4:
				scoreToBeat = 2;
				break;
			
			case 5:
				scoreToBeat = 15;
				break;
			
			case 6:
				scoreToBeat = 18;
				break;
			case 7:
				scoreToBeat = 100;
				break;
			case 8:
				scoreToBeat = 4;
				break;
			
			case 9:
				scoreToBeat = 40;
				considerPlatformCount = true;
				break;
			
			case 10:
				scoreToBeat = 15;
				break;
			
			case 11:
				scoreToBeat = 150;
				break;
			case 12:
				scoreToBeat = 60;
				break;
			
			case 13:
				scoreToBeat = 100;
				break;
			case 14:
				scoreToBeat = 15;
				break;
			case 15:
				scoreToBeat = 15;
				break;
			
			case 16:
				scoreToBeat = 200;
				break;
			case 17:
				scoreToBeat = 20;
				considerPlatformCount = true;
				break;
			case 18:
				scoreToBeat = 50;
				considerPlatformCount = true;
				break;
			
			case 19:
				scoreToBeat = 20;
				break;
			case 20:
				scoreToBeat = 45;

				considerPlatformCount = true;
				break;
			case 21:
				scoreToBeat = 50;
				break;
			
			case 22:
				scoreToBeat = 8;
				isShooterLevel = true;
				break;
			
			case 23:
				scoreToBeat = 60;
				break;
			
			case 24:
				scoreToBeat = 25;
				break;
			
			case 25:
				scoreToBeat = 30;
				break;
			
			case 26:
				scoreToBeat = 50;
				break;
			case 27:
				scoreToBeat = 7;
				break;
			
			case 28:
				scoreToBeat = 30;
				break;
			
			case 29:
				scoreToBeat = 300;
				break;
			
			case 30:
				scoreToBeat = 4;
				isShooterLevel = true;
				break;
			case 31:
				scoreToBeat = 20;
				break;
			
			case 32:
				scoreToBeat = 100;
				break;
			
			case 33:
				scoreToBeat = 40;
				break;
				
			case 34:
				scoreToBeat = 4;
				isShooterLevel = true;
				break;
			
			case 35:
				scoreToBeat = 20;
				break;
			
			case 36:
				scoreToBeat = 10;
				break;
			

			case 37:
				scoreToBeat = 25;
				break;
			case 38:
				scoreToBeat = 50;
				break;
			case 39:
				scoreToBeat = 4;
				isShooterLevel = true;
				break;
			
			case 40:
				scoreToBeat = 50;

				considerPlatformCount = true;
				break;
			case 41:
				scoreToBeat = 50;
				break;
			case 42:
				scoreToBeat = 100;
				break;
			case 43:
				scoreToBeat = 51;
				break;
			
			case 44:
				scoreToBeat = 300;
				break;
			
			case 45:
				scoreToBeat = 6;
				isShooterLevel = true;
				break;
			
			case 46:
				scoreToBeat = 400;
				break;
			case 47:
				scoreToBeat = 10;

				considerPlatformCount = true;
				break;
			
			case 48:
				scoreToBeat = 8;
				isShooterLevel = true;
				break;
			
			case 49:
				scoreToBeat = 500;
				break;
		}

		switch (level)
		{
			case 2:
			case 7:
			case 11:
			case 13:
			case 16:
			case 21:
			case 29:
			case 32:
			case 42:
			case 44:
			case 46:
			case 49:
				trueScore = score;
				break;
			
			case 3:
			case 5:
			case 6:
			case 14:
			case 31:
			case 35:
			case 36:
				trueScore = (int)dotHitCount;
				break;
			
			case 4:
			case 8:
			case 22:
			case 30:
			case 34:
			case 39:
			case 45:
			case 48:
				trueScore = (int)shooterHitCount;
				isShooterLevel = true;
				break;
			
			case 0:
			case 9:
			case 12:
			case 17:
			case 18:
			case 20:
			case 23:
			case 26:
			case 33:
			case 38:
			case 40:
			case 41:
			case 43:
				trueScore = (int)platformCount;
				considerPlatformCount = true;
				break;
			case 1:
			case 10:
			case 15:
			case 19:
			case 24:
			case 25:
			case 27:
			case 28:
			case 37:
			case 47:
				trueScore = (int)platformCount;
				considerPlatformCount = true;
				break;
		}

		if (challengesController.GetChallengeActive())
		{
			// For example, 6 dots hit against a target of 15 gives 40.
			completionPercentage = (int)(100f * trueScore / scoreToBeat);
		}
		
		
		var shooterStars = isShooterLevel ? ((int)shooterHitCount) : -1;
		
		// Endless mode shows the raw count; challenge levels cap the shown value at the target.
		var levelScoreToShow = level == -1 ? trueScore : Mathf.Min(trueScore, scoreToBeat);
		
		menuController.UpdateScore(levelScoreToShow, beatBestScore, shooterStars);
		
		// Platform-count levels finish on the call that reaches the target. Other levels finish
		// one call later through the completed latch, for example the first AddToScore after
		// dotHitCount reaches 15 on level 5.
		var complete = considerPlatformCount ? trueScore >= scoreToBeat : completed;
		// A target of −1 means there is no challenge target, so endless play never finishes here.
		if (scoreToBeat != -1 && complete)
		{
			challengesController.FinishChallenge ();
			appController.UpdateAdTimer ();
			StartCoroutine(FinishChallenge (level));
			challengesController.UpdatePanel ();
			return true;
		}
		if (trueScore >= scoreToBeat)
		{
			completed = true;
		}
		return false;
	}

	/// <summary>
	/// Recycled before removal so the pooled object is returned even though the list loses its
	/// reference.
	/// </summary>
	public void OnDeathZoneDestroyPlatform (PlatformController pc)
	{
		pc._Recycle();
		spawnedPlatforms.Remove(pc);
	}

	public void PanUp()
	{
		cameraRig.PanUp();
	}

	public void PanDown()
	{
		cameraRig.PanDown();
	}

	/// <summary>
	/// Consecutive scoring raises the reward; for example, a progression index of 3 gives 4 points.
	/// </summary>
	public int GetScoreDelta()
	{
		return platformProgressionIndex + 1;
	}

	/// <summary>
	/// The height is capped at 8, the same cap at which OnSpot stops starting growth.
	/// </summary>
	public void IncrementProgressionIndex()
	{
		platformProgressionIndex++;
		platformHeightIndex++;
		if (platformHeightIndex > 8) platformHeightIndex = 8;
	}

	public void ResetProgressionIndex()
	{
		platformProgressionIndex = 0;

		StartCoroutine(ShrinkAllPlatforms());
	}

	/// <summary>
	/// The pitch is set even when sound is off, and any index of 0 or less resets it to 1.
	/// </summary>
	public void PlaySound(AudioSource source, AudioClip clip, int pitchIndex = 0, bool shouldVibrate = false)
	{
		if (pitchIndex > 0)
		{
			source.pitch = 1f + pitchIndex * platformPitchStep;
		}
		else
		{
			source.pitch = 1f;
		}

		if (appController.soundEnabled) source.PlayOneShot(clip);
	}

	/// <summary>
	/// Takes the unlock snapshots, records the finger's base height, pools 10 of each named prefab
	/// and 20 balls, and creates the lists. It sets started, so it runs only once.
	/// </summary>
	void _Start()
	{		
		lastChallengeCount = appController.challengesComplete;
		lastHighScore = appController.bestScore;
		initialFingerHeight = fingerTransform.localPosition.y;

		// Pool prefabs.
		prefabs = new Dictionary<string, GameObject>();
		var prefabCount = _prefabs.Length;
		for (var i = 0; i < prefabCount; ++i)
		{
			prefabs.Add(_prefabs[i].name, _prefabs[i]);
		}
		foreach (var kv in prefabs)
		{
			var prefab = kv.Value;
			prefab.CreatePool(10);
		}

		ballPrefab.CreatePool(20);
		
		spawnedPlatforms = new List<PlatformController>();
		platformsToRemove = new List<PlatformController>();
		spawnedTubes = new List<GameObject>();
		tubesToRemove = new List<GameObject>();

		started = true;
	}

	/// <summary>
	/// firstRound is cleared only by a non-challenge round. The completion percentage is zeroed so
	/// a failure report does not carry the last round's value.
	/// </summary>
	void StartRound()
	{
		menuController.StartGame();
		menuController.UpdateScore(score, false, -1);
		roundActive = true;
		player.StartBounce(true);

		if (!challengesController.GetChallengeActive())
		{
			appController.firstRound = false;
		}
		
		if (appController.gdprOptIn)
		{
			if (challengesController.GetChallengeActive())
			{
				Debug.Log("GA CHAL START");
				GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(
					GameAnalyticsSDK.GAProgressionStatus.Start, 
					"chal",
					challengesController.GetCurrentLevel());
			}
			else
			{
				Debug.Log("GA START");
				GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, "game");
			}
		}

		completionPercentage = 0;

		appController.SetGameplayStartTime();
	}

    /// <summary>
    /// Only the first touch is read. With no touch, OnRubber coasts the pole every frame, and a new
    /// touch zeroes the velocity so the spin stops.
    /// </summary>
    private void CheckInput()
    {
        if (Input.touchCount == 0)
        {
            oldTouchPosition = Vector2.zero;
            oldTouchNull = true;
            OnRubber();
        }
        else if (Input.touchCount > 0)
        {
            var t = Input.touches[0];
            
	        switch (t.phase)
	        {
		        case TouchPhase.Began:
			        rotationVelocity = 0f;
			        break;
		        case TouchPhase.Stationary:
			        break;
		        case TouchPhase.Moved:
			        break;
		        case TouchPhase.Ended:
			        break;
		        case TouchPhase.Canceled:
			        break;
	        }

            // The first frame of a touch only records its position. Later moves rotate the pole
            // only while a round is active, but the position is tracked either way so a round
            // starting mid-drag does not jump.
            if (Input.touchCount == 1)
            {
                if (oldTouchNull)
                {
                    oldTouchPosition = Input.GetTouch(0).position;
                    oldTouchNull = false;
                    OnBeginDrag(t.position);
                }
                else if (t.phase == TouchPhase.Moved)
                {
                    var newTouchPosition = t.position;
                    // Dividing by the negative screen width turns a rightward drag into a negative
                    // fraction; for example, 108 px on a 1080 px screen gives −0.1.
                    var deltaX = (newTouchPosition.x - oldTouchPosition.x) / -Screen.width;

                    if (roundActive)
                    {
                        OnDrag(deltaX);
                    }

                    oldTouchPosition = newTouchPosition;
                    oldTouchNull = false;
                }
            }
        }
    }
    
    private void OnBeginDrag(Vector2 fingerPos)
    {
    }

    /// <summary>
    /// The drag fraction becomes degrees; for example, −0.1 with one revolution per width gives
    /// −36. The unclamped value is kept as velocity, so coasting continues at the drag speed.
    /// </summary>
    private void OnDrag(float deltaX)
    {
	    deltaX *= appController.controlsInverted ? -1f : 1f;
		
	    var deltaRotationSpeedInDegrees = deltaX * (revolutionsToScreenWidths * 360f);
	    
	    RotateBy(deltaRotationSpeedInDegrees);
	   
	    rotationVelocity = deltaRotationSpeedInDegrees;
    }

    /// <summary>
    /// Each frame without a touch multiplies the velocity by the damping factor; for example, 0.9
    /// turns 20 into 18, then 16.2.
    /// </summary>
    private void OnRubber()
    {
        rotationVelocity *= rotationDampening;
        RotateBy(rotationVelocity);
    }

    private void SetPoleRotation(float rotationZ)
    {
        var eulerZ = poleRotator.eulerAngles;
        eulerZ.z = rotationZ;
        poleRotator.eulerAngles = eulerZ;
    }

    /// <summary>
    /// Clamps the step to ±maxRotationSpeedInDegrees and applies it as a relative z rotation with
    /// the sign flipped, so positive drag values turn the pole the other way.
    /// </summary>
    private void RotateBy(float deltaX)
    {
	    if (deltaX > maxRotationSpeedInDegrees)
	    {
		    deltaX = maxRotationSpeedInDegrees;
	    }
	    else if (deltaX < -maxRotationSpeedInDegrees)
	    {
		    deltaX = -maxRotationSpeedInDegrees;
	    }

        deltaRotation.z = -deltaX;
        poleRotator.Rotate(deltaRotation);
    }

    /// <summary>
    /// Later platforms start 0.03 s × index later, which ripples the turn along the row over 0.5 s
    /// of smoothed easing.
    /// </summary>
    private IEnumerator RotatePlatformTo(PlatformController pc, float stopAngle, int index)
    {
	    var wait = 0.03f;
	    yield return new WaitForSeconds(wait * index);
	    var startAngle = pc.GetZRotation();
	    var dur = 0.5f;
	    var time = 0f;
	    while (time < dur)
	    {
		    time += Time.deltaTime;
		    var perc = Tools.Juice(time / dur, Tools.Flavor.SMOOTH);
		    var lerpAngle = Mathf.Lerp(startAngle, stopAngle, perc);
		    pc.SetPosForAngle(lerpAngle);
		    yield return new WaitForEndOfFrame();
	    }
    }

    /// <summary>
    /// Resets the pole and re-lays the platforms from the one the player last stood on, then
    /// resumes the round after 0.8 s.
    /// </summary>
    public IEnumerator Revive()
    {
        Debug.Log("Reviving...");
	    revivedOnce = true;
	    
	    SetPoleRotation(0f);
	    lastPlatformAngle = 270f;

	    var firstIndex = spawnedPlatforms.IndexOf (player.GetLastPlatform());
	    Debug.Log("first ind " + firstIndex);

	    var angleRangeStart = 0f;

	    float angleOffset = 270f;

	    // In a challenge, the layout is kept and shifted by an offset chosen so that platform 0
	    // lands on 270 degrees plus a full turn.
	    if (challengesController.GetChallengeActive())
	    {
		    var pc = spawnedPlatforms[0];
		    angleOffset = pc.GetAngle() - 270f;
	    }

	    var platCount = spawnedPlatforms.Count;
	    for (var i = firstIndex; i < platCount; ++i)
	    {
		    if (!challengesController.GetChallengeActive())
		    {
			    // Outside a challenge, the spread ramps from 0 at the front of the list to
			    // currentAngleRange. Index 0 therefore keeps 270 degrees, and each platform is
			    // made static and laid out as a fresh random walk.
			    var angleRange = Mathf.Lerp(angleRangeStart, currentAngleRange, (float)i / platCount);
			    var angle = -angleRange * 0.5f + Random.value * angleRange;
			    var actualAngle = lastPlatformAngle + angle;
			    lastPlatformAngle = actualAngle;
			    PlatformController pc = spawnedPlatforms[i];
			    pc.MakeStatic();
			    StartCoroutine(RotatePlatformTo(pc, actualAngle, i));
		    }
		    else
		    {
			    var angle = spawnedPlatforms[i].GetAngle() - angleOffset;
			    lastPlatformAngle = angle;
			    PlatformController pc = spawnedPlatforms[i];
			    StartCoroutine(RotatePlatformTo(pc, angle + 360f, i));
		    }
	    }
	    
	    platformCount++;
	    
	    yield return new WaitForSeconds(0.8f);
	    
	    roundActive = true;
	    SetInputEnabled(true);
	    player.StartBounce(true);
    }

    /// <summary>
    /// Each call advances the scale, angle, shooter, star, spot and moving countdowns, then spawns
    /// one platform from the pool under the pole, sets it up and appends it to spawnedPlatforms.
    /// </summary>
    private PlatformController SpawnPlatform(string prefabName, float zPos)
    {
	    PlatformController platform = null;
	    var level = challengesController.GetCurrentLevel();

	    platformScaleDownCounter--;
	    if (platformScaleDownCounter == 0)
	    {
		    currentPlatformScale -= platformScaleDelta;
		    if (currentPlatformScale < minPlatformScale) currentPlatformScale = minPlatformScale;
		    platformScaleDownCounter = platformScaleDownCount;
	    }
	    

	    platformAngleRangeCounter--;
	    if (platformAngleRangeCounter == 0)
	    {
		    currentAngleRange += angleRangeDelta;
		    if (currentAngleRange > maxAngleRange) currentAngleRange = maxAngleRange;
		    platformAngleRangeCounter = platformAngleRangeCount;
	    }

	    var shooter = false;
	    // When the countdown runs out, this platform becomes a shooter and the next gap is drawn
	    // again; the listed levels replace the random gap with a fixed one, or with 8 to 19 for
	    // level 48.
	    shooterCounter--;
	    if (shooterCounter <= 0)
	    {
		    shooter = true;
		    shooterCounter = shooterInterval + Random.Range(0, 10);
		    if (level == 8)
		    {
			    shooterCounter = 10;
		    }
		    else if (level == 22)
		    {
			    shooterCounter = 5;
		    }
		    else if (level == 30)
		    {
			    shooterCounter = 15;
		    }
		    else if (level == 32)
		    {
			    shooterCounter = 2;
		    }
		    else if (level == 48)
		    {
			    shooterCounter = Random.Range(8, 20);
		    }
		    else if (level == 49)
		    {
			    shooterCounter = 3;
		    }

		    currentShooterInterval = shooterCounter;
	    }

	    var silver = false;
	    starCounter--;
	    if (starCounter <= 0 && !shooter)
	    {
		    silver = true;
		    starCounter = 1 + Random.Range(0, 20);
	    }
	    silver = false;

	    // silver is already false at this point, so only a shooter platform blocks a spot.
	    var spot = false;
	    spotCounter--;
	    if (spotCounter <= 0 && !shooter && !silver)
	    {
		    spot = true;
		    // Easy spots repeat on the very next platform, because Random.Range(0, 1) is always 0.
		    // The other 30% wait 1 to 15 platforms.
		    var easy = Random.value < 0.7f;
		    if (easy)
		    {
			    spotCounter = 1 + Random.Range(0, 1);
		    }
		    else
		    {
			    spotCounter = 1 + Random.Range(0, 15);
		    }
	    }

	    // The ban comes before the forced-spot levels, but those sets do not overlap, so neither
	    // step undoes the other.
	    if (level == 21 || level == 42)
	    {
		    spot = false;
	    }
		
	    switch (level)
	    {
		    case 24:
		    case 25:
		    case 27:
		    case 28:
		    case 1:
		    case 10:
		    case 15:
		    case 19:
		    case 37:
		    case 47:
			    // These levels put a spot on every platform after the first.
			    if (platformsSpawnedThisLevel > 0)
				    spot = true;
			    break;
	    }
	    
	    var moving = false;
	    movingCounter--;
	    if (movingCounter <= 0)
	    {
		    moving = true;
		    // The default gap to the next moving platform is 5 to 24, replaced by fixed gaps on
		    // the listed levels.
		    movingCounter = 5 + Random.Range(0, 20);
		    if (level == 6)
		    {
			    movingCounter = 10;
		    }
		    else if (level == 14)
		    {
			    movingCounter = 10;
		    }
		    else if (level == 20)
		    {
			    movingCounter = 5;
		    }
		    else if (level == 27)
		    {
			    movingCounter = 2;
		    }
		    else if (level == 28)
		    {
			    movingCounter = 29;
		    }
		    else if (level == 34)
		    {
			    movingCounter = 10;
		    }
		    else if (level == 35)
		    {
			    movingCounter = 10;
		    }
		    else if (level == 40)
		    {
			    movingCounter = 10;
		    }
		    else if (level == 41)
		    {
			    movingCounter = 5;
		    }
		    else if (level == 43)
		    {
			    movingCounter = 2;
		    }
		    else if (level == 45)
		    {
			    movingCounter = 15;
		    }
		    else if (level == 46)
		    {
			    movingCounter = 10;
		    }
		    else if (level == 47)
		    {
			    movingCounter = 1;
		    }
	    }
	    // special scenarios for super static levels
	    if (level == 36 && spot)
	    {
		    moving = true;
	    }
	    else if (level == 48)
	    {
		    if (shooter)
		    {
			    moving = true;
		    }
		    else
		    {
			    moving = false;
		    }
	    }
	    else if (level == 49 && spot)
	    {
		    moving = true;
	    }

	    var platformGo = prefabs[prefabName].Spawn(poleRotator, Vector3.zero);
	    platform = platformGo.GetComponent<PlatformController>();

	    var angleRange = currentAngleRange;
	    var angle = -angleRange * 0.5f + Random.value * angleRange;
	    var actualAngle = lastPlatformAngle + angle;
	    // The first platform of a level always sits at 270 degrees, whatever the range.
	    if (platformsSpawnedThisLevel == 0) actualAngle = 270f;
	    lastPlatformAngle = actualAngle;

	    var platformColor = platformColorRemap[platformColorIndex];

	    // The check uses the spawn count before the increment below. With a totalDistance of 10,
	    // the platform spawned when the count is 11 gets the first flag, and later ones get the
	    // second flag because 10 exceeds 3. A count of 1 never gets the first flag.
	    var indicateNeverReached = platformsSpawnedThisLevel == (menuController.totalDistance + 1) && platformsSpawnedThisLevel != 1;
	    var indicateNeverReachedAgain = platformsSpawnedThisLevel > (menuController.totalDistance + 1) && menuController.totalDistance > 3;
	    
	    platform.Setup(zPos, actualAngle, currentPlatformScale, shooter, silver, spot, moving, this, platformColor, indicateNeverReached, indicateNeverReachedAgain);

	    // New platforms match the current height step, so they line up with platforms already
	    // grown by OnSpot.
	    float initialScale = 0.15f;
	    float scaleDelta = 0.05f;
	    var scale = initialScale + platformHeightIndex * scaleDelta;
	    platform.SetVerticalScale(scale);
	    lastSpawnedPlatform = platform;
	    ++platformsSpawnedThisLevel;
	    spawnedPlatforms.Add(platform);
	    return platform;
    }

    private void SpawnNextTube()
	{
	    var initialZPos = 0f;
	    var newZPos = lastSpawnedTube == null ? initialZPos : lastSpawnedTube.transform.localPosition.z + tubeLength;
		SpawnTube(newZPos);
	}

	private void SpawnTube(float zPos)
	{
		Vector3 pos = Vector3.zero;
		pos.z = zPos;
		var tube = tubePrefab.Spawn(poleRotator, Vector3.zero);
		tube.transform.localPosition = pos;
		tube.GetComponentInChildren<MeshRenderer>().enabled = !bgEnabled;
		lastSpawnedTube = tube;
		spawnedTubes.Add(tube);
	}

	private void SpawnNextPlatform()
    {
        if (lastSpawnedPlatform != null)
        {
            // Spaced platformZSeparation from the last platform, as MovePlatforms lays them.
            var zPos = lastSpawnedPlatform.GetZPos() + platformZSeparation;
            var neutralName = "p_reg";
	        SpawnPlatform(neutralName, zPos);
        }
    }

	public List<PlatformController> GetSpawnedPlatforms()
	{
		return spawnedPlatforms;
	}

	/// <summary>
	/// Advances the color index with wraparound and resets the scale ramp. It then starts one ball
	/// from the shooter to each platform from the hit one to the end, re-applying the scale
	/// countdown per ball so later platforms revive smaller. It ends at once; the balls fly in
	/// their own coroutines.
	/// </summary>
	public IEnumerator ShootBalls(Transform shooterTransform, PlatformController platform)
	{
		platformColorIndex++;
		if (platformColorIndex >= platformColorCount) platformColorIndex = 0;

		currentPlatformScale = startPlatformScale;
		platformScaleDownCounter = platformScaleDownCount;

		var index = spawnedPlatforms.IndexOf(platform);
		var platCount = spawnedPlatforms.Count;
		var ballsShot = 0;
		for (var i = index; i < spawnedPlatforms.Count; i++)
		{
			PlatformController pc = spawnedPlatforms[i];
			
			var ball = ballPrefab.Spawn();

			var color = pc.GetInnerColor(platformColorRemap[platformColorIndex]);

			ball.GetComponent<MeshRenderer>().material.color = color;
			ball.GetComponent<TrailRenderer>().startColor = color;

			// The trail starts in the ball's color and fades to transparent.
			color.a = 0f;
			ball.GetComponent<TrailRenderer>().endColor = color;

			platformScaleDownCounter--;
			if (platformScaleDownCounter == 0)
			{
				currentPlatformScale -= platformScaleDelta;
				if (currentPlatformScale < minPlatformScale) currentPlatformScale = minPlatformScale;
				platformScaleDownCounter = platformScaleDownCount;
			}

			StartCoroutine(ShootBall(ball, pc, shooterTransform, ballsShot, currentPlatformScale));
			ballsShot++;
		}

		yield break;
	}

	/// <summary>
	/// The ball stays hidden for 0.05 s × pitchIndex, so balls leave one after another. The start
	/// and end points are re-read each frame because both the shooter and the platform may move. On
	/// arrival the pop rises in pitch with the order, and the platform revives with the new color
	/// and scale.
	/// </summary>
	private IEnumerator ShootBall(GameObject ball, PlatformController pc, Transform shooterT, int pitchIndex, float platformScale)
	{
		ball.SetActive(false);
		var delay = 0.05f;
		yield return new WaitForSeconds(delay * pitchIndex);
		ball.SetActive(true);
		
		var dur = 0.4f;
		var time = 0f;
		
		while (time < dur)
		{
			Vector3 start = shooterT.position;
			Vector3 stop = pc.GetPos();

			time += Time.deltaTime;
			var perc = Tools.Juice(time / dur, Tools.Flavor.SIN);
			var lerpPos = Vector3.Lerp(start, stop, perc);
			ball.transform.position = lerpPos;
			yield return new WaitForEndOfFrame();
		}

		ball.Recycle();
		
		PlaySound(clipPlayer, popSound, pitchIndex);

		StartCoroutine(pc.Revive(platformColorRemap[platformColorIndex], platformScale));
	}

	/// <summary>
	/// Waits for the fade to finish before adding one platform at the far end, keeping the count
	/// steady.
	/// </summary>
	private IEnumerator FadePlatform(PlatformController platform)
	{
		yield return StartCoroutine(platform.Fade());
		SpawnNextPlatform();
	}

	/// <summary>
	/// Slides the row back by one separation over dur, re-spacing every platform from the first
	/// one's z. For example, with a separation of 5 and the first platform at 0, the row ends at
	/// −5, 0, 5 and so on. It then recycles the leading platforms past z −15 and fades the hit one.
	/// </summary>
	public IEnumerator MovePlatforms(float dur, PlatformController hitPlatform, bool hitLastSpot)
	{
		var platCount = spawnedPlatforms.Count;
		if (platCount == 0) yield break;
		
		var startZ = spawnedPlatforms[0].GetLocalPos().z;
		var stopZ = startZ - platformZSeparation;

		var tubeStartZ = spawnedTubes[0].transform.localPosition.z;
		var tubeStopZ = tubeStartZ - tubeLength;

		var time = 0f;

		while (time < dur)
		{
			time += Time.deltaTime;
			var perc = Tools.Juice(time / dur, Tools.Flavor.LINEAR);
			var zLerp = Mathf.Lerp(startZ, stopZ, perc);

			// Set local positions for all platforms.
			for (var i = 0; i < platCount; ++i)
			{
				if(i >= spawnedPlatforms.Count || spawnedPlatforms[i] == null) continue;
				
				var localPos = spawnedPlatforms[i].GetLocalPos();
				localPos.z = zLerp + platformZSeparation * i;
				spawnedPlatforms[i].SetLocalPos(localPos);
			}

			yield return new WaitForEndOfFrame();
		}

		var destroyZThreshold = -15;

		// Only the leading run below the threshold is collected, which relies on the list being in
		// z order.
		for (int i = 0; i < spawnedPlatforms.Count; i++)
		{
			if (spawnedPlatforms[i].GetZPos() < destroyZThreshold)
			{
				platformsToRemove.Add(spawnedPlatforms[i]);
			}
			else
			{
				break;
			}
		}

		var removeCount = platformsToRemove.Count;
		for (int i = 0; i < removeCount; i++)
		{
			platformsToRemove[i]._Recycle();
			spawnedPlatforms.Remove(platformsToRemove[i]);
		}
		platformsToRemove.Clear();
		
		if (hitPlatform != null) StartCoroutine(FadePlatform(hitPlatform));
	}

	/// <summary>
	/// Plays at whatever pitch clipPlayer already has, because this overload does not reset it.
	/// </summary>
	void PlaySound(AudioClip clip)
	{
		if (appController.soundEnabled) clipPlayer.PlayOneShot(clip);
	}

	/// <summary>
	/// Saves a new best only when the score beats it, saves the coin count and counts the game as
	/// played every time. Returns whether the best score was beaten.
	/// </summary>
	bool UpdateBest()
	{
		var beatBestScore = score > appController.bestScore;
		if (beatBestScore) // newly set high score
		{
			appController.bestScore = score;
			appController.SaveBestScore();
			menuController.UpdateBestScore(score);
		}
		appController.SaveCoinCount();
		
		appController.lifetimeTotalGamesPlayed++;
		appController.SaveLifetimeTotalGamesPlayed();
		
		return beatBestScore;
	}
}
