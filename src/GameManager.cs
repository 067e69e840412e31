/*
 * Runs one session of a parking game in a Unity scene. At Start it reads the saved level and audio
 * setting and builds the level through the LevelSettings singleton. While a tap is held, it spawns
 * cars from the current platform's queue and sends them down free tracks. Cars report back through
 * their finishedMovement and onCrash callbacks: parks count toward the level's numberOfParkings
 * and lead to FinishParking and WinGame, while crashes count carCount down to LoseGame.
 * gamePaused, isCameraMoving and an open main menu gate the input loop in Update, and the menu,
 * shop, lose and continue panels are shown and hidden with DOTween fades and moves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class GameManager : MonoBehaviour
{
	/// <summary>
	/// Cached singleton reference, filled lazily by the getter below.
	/// </summary>
	private static GameManager instance;
	public static GameManager Instance
	{
		// When nothing is cached, the scene is searched with FindObjectOfType on each call; if no
		// live GameManager is found the getter returns null and the next call searches again.
		get {
			if (instance == null)
			{
				GameManager instanceFound = FindObjectOfType<GameManager>();

				// only set it when instance is found, is live and is not being destroyed
				if ((instanceFound != null) && !instanceFound.destroyed)
				{
					instance = instanceFound;
				}
			}

            return instance;
		}

		private set {
			instance = value;
		}
	}

	/// <summary>
	/// Invoked first in RestartGameRoutine, before the flash and the level reset; it is null when
	/// nothing has subscribed.
	/// </summary>
	public Action onGameRestart;

    private bool destroyed = false;

    [SerializeField]
    private Text timer;

    [Header("Settings and References")]
    [Space(10)]
    [SerializeField]
    private float explosionForce = 400f;
    [SerializeField]
    private Camera playerCamera;
    [SerializeField]
    private Image fadeInScreen;

    [SerializeField]
    private Material greenLight, orangeLight, redLight;

    [SerializeField]
    private GameObject carRagdoll;

    [SerializeField]
    private Material skyboxMaterial;

    [SerializeField]
    private GameObject locoRagdoll;
    [SerializeField]
    private GameObject cartRagdoll;
    [SerializeField]
    private GameObject winPanel;
    [SerializeField]
    private GameObject continuePanel;
    [SerializeField]
    public GameObject losePanel;
    [SerializeField]
    private Transform centerPosition, topPosition;
    [SerializeField]
    private Text carCountText;

    [SerializeField]
    private Image parkPanel;
    [SerializeField]
    private Text parkText;

    [SerializeField]
    public Transform ragdollParent;
    [SerializeField]
    public Transform cameraMenuPos;

    [SerializeField]
    public GameObject mainMenuPanel;

    [SerializeField]
    public GameObject mainOverlayPanel;

    [SerializeField]
    public GameObject collectPickupEffect;

    //store page:
    [SerializeField]
    public GameObject shopPanel;
    [SerializeField]
    public Transform shopOutsidePos;
    [SerializeField]
    public Transform shopInsidePos;
    //shop page
    [SerializeField]
    public GameObject coinsParent;

    [SerializeField]
    public Image logoImage;

    [SerializeField]
    public Text shopImage;

    private int logoClicks = 0;
    private int shopClicks = 0;

    public Color activeCarBgColor, inactiveCarBgColor, unavailableCarBgcolor;

    public GameObject textMessagePrefab;

    public List<UnityEngine.UI.Button> carButtons = new List<UnityEngine.UI.Button>();

    public Sprite musicOnSprite;
    public Sprite musicOffSprite;

    public Image musicButton;
    public Image carsButton;
    public Image carsReturnButton;

    public Image playButton;

    public Image settingsButton;

    public Image replayButton;

    public Image adButton;

    [HideInInspector]
	public bool musicOn;

    public GameObject carPrefab;
    public GameObject platformRagDoll;
    public GameObject explosionPrefab;

    /// <summary>
    /// carCount is reset to this at each level load and on continue, and only crashes lower
    /// carCount, so this is the number of crashes allowed; with 40, the fortieth crash triggers
    /// LoseGame.
    /// </summary>
    public int maxCards = 40;

	private bool isCarDriving = false;
    private bool isCarWaiting = false;
    private GameObject currentCar;
    private TracksMovement currentCarMovement;
    /// <summary>
    /// Minimum seconds between spawns while the tap is held; Update compares Time.time with
    /// lastCarSpawn plus this value.
    /// </summary>
    public float spawnCarEvery = 0.3f;

    /// <summary>
    /// Rest position of the sign panel, captured in Start; ShowSign puts the panel back here before
    /// each rise.
    /// </summary>
    private Vector3 signFirstPos;

    public Material parkingTaken;
    public Material parkingMaterial;

    /// <summary>
    /// Cars made by SpawnCar. The list is not cleared, so the loops that destroy these cars skip
    /// entries that are already destroyed and compare equal to null.
    /// </summary>
    private List<GameObject> presentCars = new List<GameObject>();
    /// <summary>
    /// Ragdolls spawned by crashes; SetActiveLevel destroys and clears them.
    /// </summary>
    private List<GameObject> ragdolls = new List<GameObject>();

    public List<Color> topColors = new List<Color>();
    public List<Color> bottomColors = new List<Color>();

    private Color skyboxColorTop, skyboxColorBottom;

    /// <summary>
    /// Seconds of play shown by the timer; Update adds to it only on frames that pass its input
    /// gates, and level setup and WinGame reset it to 0.
    /// </summary>
    private float timeInGame = 0;
    public AudioClip carsfx;

    public AudioClip boom;
    public AudioClip click;
    public AudioClip carparked;
    /// <summary>
    /// Kept so ShowSign can kill a sign animation that is still running.
    /// </summary>
    private Sequence showSignSequence;

	public AudioSource sfxSource;

    [HideInInspector]
    public int activeLevel = 0;
    [HideInInspector]
    public int currentGameLevel = 0;

	/// <summary>
	/// Crashes left in the current level, mirrored in carCountText.
	/// </summary>
	private int carCount = 0;

	private float firstTap = 0f;
	[HideInInspector]
	public bool isTapDown = false;
	private float lastCarSpawn = 0f;

	/// <summary>
	/// Cars parked in this level, compared with the level's numberOfParkings.
	/// </summary>
	private int parkingsSecured = 0;

	/// <summary>
	/// True while the camera tweens to the platform view; Update takes no input meanwhile.
	/// </summary>
	private bool isCameraMoving = false;

	/// <summary>
	/// AudioSource on this object, played as a loop while carsInLevel is above 0.
	/// </summary>
	private AudioSource source;
	/// <summary>
	/// Cars currently driving: DriveCar adds one, and a park or crash removes one.
	/// </summary>
	private int carsInLevel = 0;

	/// <summary>
	/// Coroutine handles are kept so a new run can stop the previous one before starting.
	/// </summary>
	private IEnumerator endLevelRoutine;
    private IEnumerator levelNewRoutine;
    private IEnumerator queueRoutine;
    private IEnumerator winLevelRoutine;

    /// <summary>
    /// Position of the last queue slot at level setup; CarQueue moves the front queued car here.
    /// </summary>
    private Vector3 initialCarSpawn;
    /// <summary>
    /// Runs of CarQueue since the queue was rebuilt; 0 selects the first-run branch.
    /// </summary>
    private int queueIteration = 0;

    /// <summary>
    /// Chosen by FinishParking and applied by WinGame after its delay.
    /// </summary>
    private int newActiveLevel;

    public float waitTimeLevel = 2f;

    public Transform carQueueParent;

    private IEnumerator winWholeGameRoutine;

    public int startLevel = 0;

    /// <summary>
    /// Next pair of skybox colours. It wraps by topColors.Count, so bottomColors needs at least as
    /// many entries.
    /// </summary>
    private int skyBoxColorIndex = 0;
    /// <summary>
    /// Counts HideMainMenu calls; only the first call moves the camera.
    /// </summary>
    private int gameStartIndex = 0;

    /// <summary>
    /// Time.time of the last ContinueGame press that passed the one-second debounce.
    /// </summary>
    private float lastAdClick = 0;

    /// <summary>
    /// Cars parked during the current held tap; this drives the coin reward in OnCarFinished.
    /// </summary>
    private int currentParkingPoints = 0;

    [HideInInspector]
    public bool gamePaused = false;

    private void Start()
    {
        
        currentParkingPoints = 0;
        // Defaults to 1 when nothing is saved, so audio starts on for a new player.
        int val = PlayerPrefs.GetInt("Audio", 1);

        musicOn = val > 0;

        UpdateMusicButton();

        // The material is copied so the SetColor calls in TriggerSkyboxColorChange change the copy
        // and not the asset.
        RenderSettings.skybox = new Material(skyboxMaterial);

        // The inspector value is replaced by the saved level, which is 0 when none is saved.
        startLevel = PlayerPrefs.GetInt("Level", 0);

        LevelSettings.Instance.SummonLevelAtPosition(startLevel);
        // Level numbers keep growing past the level list: the modulo picks the list entry and the
        // division picks levelMultiplyer. Example: with 5 levels and saved level 12,
        // currentGameLevel is 2 and levelMultiplyer is 12 / 5 + 1 = 3.
        currentGameLevel = startLevel % LevelSettings.Instance.levels.Count;

        source = gameObject.GetComponent<AudioSource>();

        isCameraMoving = false;
        winPanel.SetActive(false);
        losePanel.SetActive(false);
        continuePanel.SetActive(false);

        // SetLight reads GetCurrentPlatform, so it has to follow the summon above.
        SetLight(0);

        LevelSettings.Instance.levelMultiplyer = startLevel / LevelSettings.Instance.levels.Count + 1;
        // Passing false snaps the camera to the platform view. ShowMainMenu below then snaps it to
        // the menu view, and HideMainMenu later tweens it back.
        SetActiveLevel(startLevel, false, startLevel);
        fadeInScreen.gameObject.SetActive(false);

        parkPanel.gameObject.SetActive(false);
        parkText.gameObject.SetActive(false);
        // Stored before any sign appears, because ShowSign moves the panel.
        signFirstPos = parkPanel.transform.localPosition;
        ShowMainMenu();
        GetAd();
    }

    public GameLevel GetCurrentPlatform()
    {
        // Returns the platform object LevelSettings created last; tracks, queue, trains, spotlight
        // and camera position are all read from it.
        return LevelSettings.Instance.lastGameObject;
    }

    public float GetSpeedModifierByLevel(int level)
    {
        if (level == 0)
        {
            return 1f;
        }

        if (level == 1)
        {
            return 1f;
        }

        if (level == 2)
        {
            return 1f;
        }

        if (level == 3)
        {
            return 1f;
        }

        return 1f;
    }

	/// <summary>
	/// Replays the current level after a loss. SetActiveLevel is called with gameContinue true, so
	/// present cars are destroyed and trains resummoned on the same platform, and the camera is
	/// left where it is. gamePaused, set by LoseGameRoutine, stays true through the 0.2 s wait, so
	/// Update takes no tap while the lose panel fades.
	/// </summary>
	private IEnumerator RestartGameRoutine()
	{
		// Custom Actions - Listen for any event for the restart game
		if (onGameRestart != null)
		{
			onGameRestart();
		}

		FlashFadeIn(new Color(1,1,1), 2f, 1f);

		SetActiveLevel(activeLevel, true, currentGameLevel, true);
        LevelSettings.Instance.levelMultiplyer = activeLevel / LevelSettings.Instance.levels.Count + 1;

        // Any earlier punch on the button is killed and its scale reset to 1 first, so quick
        // repeated presses neither stack punches nor leave the button off-size.
        DOTween.Kill(replayButton);
        replayButton.GetComponent<AudioSource>().Play();
        replayButton.transform.localScale = Vector2.one;
        replayButton.transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.2f);

        DOTween.Kill(losePanel.transform);
        losePanel.GetComponent<CanvasGroup>().alpha = 1f;
        losePanel.GetComponent<CanvasGroup>().DOFade(0f, 0.4f).OnComplete(() =>
        {
            losePanel.SetActive(false);
            settingsButton.gameObject.SetActive(true);
        });
        yield return new WaitForSeconds(0.2f);
        winPanel.SetActive(false);
        gamePaused = false;
        currentParkingPoints = 0;
	}

	public void RestartGame()
	{
		// The routine waits 0.2 s, so a UI button can't call it directly and goes through
		// StartCoroutine.
		StartCoroutine(RestartGameRoutine());
	}

	public void NextLevel()
	{      
		
		// Hides the result panels and unpauses without loading another level.
		winPanel.SetActive(false);
		losePanel.SetActive(false);
		continuePanel.SetActive(false);
		currentParkingPoints = 0;
		gamePaused = false;
	}

	public void ContinueGame()
	{
        // Presses less than one second apart are ignored: one at 5.0 s is accepted, one at 5.6 s
        // is ignored and one at 6.1 s is accepted.
        if (Time.time < lastAdClick + 1)
        {
            return;
        }

        // Stamped before the availability check, so a press that finds no ad also starts the
        // one-second window.
        lastAdClick = Time.time;

        // Check network connection and cached ad content for reward based ads
        if ((Application.internetReachability == NetworkReachability.NotReachable) || !TapJoyAdVideo.Instance.IsContentAvailable())
        {
            // No network connection or no ad content
            Transform parentTransform = adButton.transform.parent;
            // The game stays paused with the lose panel up; only a floating message appears over
            // the ad button.
            replayButton.GetComponent<AudioSource>().Play();

            // Show in UI
            ShowMessageUI("Ad unavailable", parentTransform, adButton.transform.position);
            return;
        }

        // Unlike RestartGame, the level is not rebuilt: cars parked so far stay in place and
        // carCount is refilled to maxCards.
        FlashFadeIn(new Color(1, 1, 1), 2f, 1f);

        winPanel.SetActive(false);
        
        DOTween.Kill(losePanel.transform);
        losePanel.GetComponent<CanvasGroup>().alpha = 1f;
        losePanel.GetComponent<CanvasGroup>().DOFade(0f, 0.4f).OnComplete(() =>
        {
            losePanel.SetActive(false);
            settingsButton.gameObject.SetActive(true);
        });
        gamePaused = false;
        continuePanel.SetActive(false);
        if (GetCurrentPlatform().movablePlatform)
            GetCurrentPlatform().AddPlatform();

        carCount = maxCards;
        carCountText.text = carCount.ToString();
        DOTween.Kill(adButton);
        adButton.GetComponent<AudioSource>().Play();
        adButton.transform.localScale = Vector2.one;
        adButton.transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.2f);

        // The ad is requested after the game state is restored; Update skips input while the ad
        // singleton reports isAdPlaying.
        TapJoyAdVideo.Instance.ShowVideoAd();
    }

    private IEnumerator TriggerSkyboxColorChange()
    {
        // Blends the skybox gradient from its current colours to the next pair over 1.2 s.
        // progress runs from just under 1 down to 0 or below, and Color.Lerp clamps it, so after
        // 0.6 s progress is 0.5 and the colours are halfway.
        float flashAnimTimeDuration = 1.2f;
        float flashAnimTime = flashAnimTimeDuration;

        Color oldColorTop = RenderSettings.skybox.GetColor("_Color2");
        Color oldColorBottom = RenderSettings.skybox.GetColor("_Color1");

        // update target colors
        skyboxColorTop = topColors[skyBoxColorIndex];
        skyboxColorBottom = bottomColors[skyBoxColorIndex];

        while (flashAnimTime > 0)
        {
            flashAnimTime -= Time.deltaTime;
            float progress = flashAnimTime / flashAnimTimeDuration;
            RenderSettings.skybox.SetColor("_Color2", Color.Lerp(skyboxColorTop, oldColorTop, progress));
            RenderSettings.skybox.SetColor("_Color1", Color.Lerp(skyboxColorBottom, oldColorBottom, progress));

            yield return null;
        }

        // Sets the exact targets in case the last frame stopped short of them.
        RenderSettings.skybox.SetColor("_Color2", skyboxColorTop);
        RenderSettings.skybox.SetColor("_Color1", skyboxColorBottom);

        // Advances for the next level; with 4 colours, index 3 wraps to 0.
        skyBoxColorIndex++;
        skyBoxColorIndex = skyBoxColorIndex % topColors.Count;
    }

    /// <summary>
    /// Rebuilds level lvl on the current platform. It saves lvl, clears and refills the car queue
    /// with one car per carStartQueuePositions entry, clears the track flags, resets the counters
    /// and removes ragdolls, then places the camera. With gameContinue true the platform is kept
    /// and setup ends before the camera step.
    /// </summary>
    private void SetActiveLevel(int lvl, bool interpolateCamPos, int levelNumber, bool gameContinue = false)
    {
        // Saved at once, so quitting mid-level resumes at this level.
        PlayerPrefs.SetInt("Level", lvl);
        currentParkingPoints = 0;

        // Level 0 keeps the current skybox; later levels start a 1.2 s colour blend.
        if (lvl > 0)
        {
            StartCoroutine(TriggerSkyboxColorChange());
        }

        // load the next level, or on continue destroy the present cars and resummon the trains
        if (!gameContinue)
        {
            // At startup the saved level is already summoned by Start, so loading is skipped when
            // lvl is the level LevelSettings summoned last.
            if (lvl != LevelSettings.Instance.currentLevel)
            {
                LevelSettings.Instance.LoadNextLevel();
            }
        }
        else
        {
            // destroy present cars
            foreach (var car in presentCars)
            {
                if (car != null)
                {
                    Destroy(car.gameObject, 0.1f);
                }
            }

            LevelSettings.Instance.ResummonTrains();
        }

        isTapDown = false;

        GetCurrentPlatform().carQueue.Clear();
        // Destroy takes effect at the end of the frame, so the children can be destroyed while
        // iterating them.
        foreach (Transform t in carQueueParent)
        {
            Destroy(t.gameObject);
        }
        // Reset so the next CarQueue run takes its first-run branch.
        queueIteration = 0;

        string level = "Level " + (lvl + 1).ToString();
        int parking = 0;
        //level info
        LevelSettings.Instance.levelMultiplyer = lvl / LevelSettings.Instance.levels.Count + 1;
        LevelInfoManager.Instance.ShowLevelInfoForLevel(level, parking, lvl, interpolateCamPos);

        activeLevel = lvl;
        parkingsSecured = 0;
        carsInLevel = 0;

        // Refilled here, so the crash allowance starts fresh each level.
        carCount = maxCards;
        carCountText.text = carCount.ToString();

        // remove cars in queue
        for (int i = 0; i < GetCurrentPlatform().carQueue.Count; i++)
        {
            Destroy(GetCurrentPlatform().carQueue[i]);
        }
        GetCurrentPlatform().carQueue.Clear();

        // create car queue
        for (int i = 0; i < GetCurrentPlatform().carStartQueuePositions.Length; i++)
        {
            var prefab = CurrentCarManager.Instance.GetCurrentCarPrefab();
            GameObject qCar = Instantiate(prefab, GetCurrentPlatform().carStartQueuePositions[i].position, GetCurrentPlatform().carStartQueuePositions[i].rotation,
                carQueueParent);
            GetCurrentPlatform().carQueue.Add(qCar);
        }

        // The queue's last slot is where the front car waits; this needs at least one queue
        // position.
        initialCarSpawn = GetCurrentPlatform().carQueue[GetCurrentPlatform().carQueue.Count - 1].transform.position;

        if (lvl == 0)
        {
            timeInGame = 0;
        }

        // reset track states
        GetCurrentPlatform().ResetPlatform();

        // unmark tracks (level tracks)
        for (int i = 0; i < GetCurrentPlatform().tracks.Length; i++)
        {
            GetCurrentPlatform().tracks[i].isTaken = false;
            GetCurrentPlatform().tracks[i].isHeadedTo = false;
        }

        // unmar tracks (parking tracks)
        for (int i = 0; i < GetCurrentPlatform().parkingSpaces.Length; i++)
        {
            GetCurrentPlatform().parkingSpaces[i].GetComponent<RailTrack>().isTaken = false;
            GetCurrentPlatform().parkingSpaces[i].GetComponent<RailTrack>().isHeadedTo = false;

            // Spaces beyond the level's numberOfParkings are marked taken so they count as
            // occupied; with 5 spaces and 3 parkings, indices 3 and 4 stay taken.
            if (i >= LevelSettings.Instance.levels[LevelSettings.Instance.currentLevel % LevelSettings.Instance.levels.Count].numberOfParkings)
            {
                GetCurrentPlatform().parkingSpaces[i].GetComponent<RailTrack>().isTaken = true;
            }
        }

        foreach (var track in GetCurrentPlatform().tracks)
        {
            // OnCarFinished switches parked tracks to parkingTaken; this restores them.
            track.GetComponent<Renderer>().material = parkingMaterial;
        }

        // set light back to default (red)
        SetLight(0);

        timeInGame = 0;

        foreach (var ragdoll in ragdolls)
        {
            Destroy(ragdoll.gameObject, 0.1f);
        }
        ragdolls.Clear();

        foreach (Transform t in ragdollParent)
        {
            Destroy(t.gameObject);
        }

        if (gameContinue)
        {
            // On continue or restart the camera and arrow are left as they are.
            return;
        }

        if (!interpolateCamPos)
        {
            // A snap needs no input lock, so the arrow is updated straight away.
            Camera.main.transform.position = GetCurrentPlatform().cameraPos.position;
            Camera.main.transform.rotation = GetCurrentPlatform().cameraPos.rotation;
            SetArrowAtEmptyTrack();
        }
        else
        {
            // Update ignores input until the 3 s tween completes, and the arrow is refreshed only
            // once the camera arrives.
            isCameraMoving = true;
            Camera.main.transform.DOMove(GetCurrentPlatform().cameraPos.position, 3f);
            Camera.main.transform.DORotateQuaternion(GetCurrentPlatform().cameraPos.rotation, 3f).OnComplete(() =>
            {
                isCameraMoving = false;
                SetArrowAtEmptyTrack();
            });
        }
    }

    private void LevelCleared()
    {
        // Green flash and pause; the continue panel drops from topPosition to centerPosition with
        // a bounce, and the kill first lets a repeated call restart the drop.
        FlashFadeIn(Color.green, 2f, 1f);

        gamePaused = true;

        losePanel.SetActive(false);
        winPanel.SetActive(false);

        continuePanel.SetActive(true);
        continuePanel.transform.position = topPosition.position;
        DOTween.Kill(continuePanel.transform);
        continuePanel.transform.DOMove(centerPosition.position, 0.7f).SetEase(Ease.OutBounce);
       
        currentParkingPoints = 0;
    }

    private IEnumerator WinWholeGame()
    {
        // After 3 s, both level counters go to 0, the lose panel fades out and the win panel
        // bounces in, leaving the game paused.
        yield return new WaitForSeconds(3);
        currentParkingPoints = 0;
        FlashFadeIn(new Color(0, 1, 0), 2, 1f);
        currentGameLevel = 0;
        activeLevel = 0;

        DOTween.Kill(losePanel.transform);
        losePanel.GetComponent<CanvasGroup>().alpha = 1f;
        losePanel.GetComponent<CanvasGroup>().DOFade(0f, 0.4f).OnComplete(() =>
        {
            losePanel.SetActive(false);
        });

        continuePanel.SetActive(false);

        winPanel.transform.position = topPosition.position;
        winPanel.gameObject.SetActive(true);
        gamePaused = true;
        winPanel.transform.DOMove(centerPosition.position, 0.7f).SetEase(Ease.OutBounce);
    }

    private IEnumerator LoseGameRoutine()
    {
        // The red flash and the pause start at once; the lose panel appears 2 s later and fades in
        // over 0.8 s.
        FlashFadeIn(new Color(1, 0, 0), 2f, 1f);

		gamePaused = true;
        currentParkingPoints = 0;
        // Restored when RestartGame or ContinueGame fades the lose panel out.
        settingsButton.gameObject.SetActive(false);

        yield return new WaitForSeconds(2f);

        continuePanel.SetActive(false);
        winPanel.SetActive(false);

        losePanel.transform.position = centerPosition.position;
        losePanel.gameObject.SetActive(true);

        DOTween.Kill(losePanel.transform);
        losePanel.GetComponent<CanvasGroup>().alpha = 0f;
        losePanel.GetComponent<CanvasGroup>().DOFade(1, 0.8f);
    }

    private void LoseGame()
    {
        // A second loss during the 2 s wait restarts the sequence instead of running two at once.
        if (endLevelRoutine != null)
        {
            StopCoroutine(endLevelRoutine);
        }

        endLevelRoutine = LoseGameRoutine();
        StartCoroutine(endLevelRoutine);
    }

    private IEnumerator WinGame(bool isFinal = false)
    {
        // Pauses and, for each train that is not a car, swaps it for a loco or cart ragdoll plus
        // an explosion under ragdollParent. It then waits waitTimeLevel seconds, removes cars and
        // ragdolls, and loads newActiveLevel with a camera tween.
        gamePaused = true;
        FlashFadeIn(new Color(1, 1, 1), 2f, 1f);

        isFinal = true;

        if (isFinal)
        {
            // blow up the trains
            foreach (TracksMovement train in GetCurrentPlatform().trains)
            {
                if (!train.isCar)
                {
                    Instantiate(train.isLoco ? locoRagdoll : cartRagdoll, train.transform.position, train.transform.rotation, ragdollParent);
                    train.gameObject.SetActive(false);

                    GameObject explosion = Instantiate(explosionPrefab, train.transform.position, train.transform.rotation, ragdollParent);
                    Destroy(explosion, 3f);
                }
            }

            sfxSource.PlayOneShot(boom);
        }

        yield return new WaitForSeconds(waitTimeLevel);

        SetLight(0);
        timeInGame = 0;

        foreach (var car in presentCars)
        {
            if (car != null)
            {
                Destroy(car.gameObject, 0.1f);
            }
        }

        foreach (var ragdoll in ragdolls)
        {
            Destroy(ragdoll.gameObject, 0.1f);
        }

        foreach (var track in GetCurrentPlatform().tracks)
        {
            track.GetComponent<Renderer>().material = parkingMaterial;
        }

        // newActiveLevel was set by FinishParking before this coroutine started.
        activeLevel = newActiveLevel;
        SetActiveLevel(activeLevel, true, currentGameLevel);
        // Input stays blocked after unpausing until SetActiveLevel's camera tween clears
        // isCameraMoving.
        gamePaused = false;

        yield return new WaitForSeconds(1.5f);

        // Removes the train ragdolls and explosions once the camera move has been running for 1.5
        // s.
        foreach (Transform t in ragdollParent)
        {
            Destroy(t.gameObject);
        }
    }

    private void OnCarCrashed(TracksMovement carMovement)
    {
        // Handler for a car's onCrash: it uses up one of carCount, replaces the car with a
        // ragdoll, frees its track and ends the level when carCount reaches zero.
        isCarWaiting = false;
        isCarDriving = false;

        carMovement.gameObject.GetComponentInChildren<Animator>().SetTrigger("Death");
        carMovement.GetComponent<Rigidbody>().AddExplosionForce(1000f, carMovement.gameObject.transform.position, 1f, 3f);
        // Balances the increment in DriveCar, so the engine loop stops once no car is driving.
        carsInLevel--;

        playerCamera.transform.DOShakePosition(0.5f, 0.2f, 10, 90f, false, true);

        // update remaining cars
        carCount--;
        // Example: with maxCards 40 and 39 earlier crashes, carCount reaches 0 here and LoseGame
        // runs below.
        carCountText.text = carCount.ToString();
        carCountText.transform.localScale = Vector3.one;
        DOTween.Kill(carCountText.transform);
        carCountText.transform.DOPunchScale(new Vector3(0.06f, 0.06f, 0.06f), 0.5f);

        // spawn ragdoll
        GameObject ragdoll = Instantiate(carRagdoll, carMovement.transform.position, carMovement.transform.rotation);
        Rigidbody[] bodies = ragdoll.GetComponentsInChildren<Rigidbody>();
        RagdollBit[] bits = ragdoll.GetComponentsInChildren<RagdollBit>();

        foreach (RagdollBit bit in bits)
        {
            // Ragdoll pieces take the destroyColor of the car currently selected in the shop.
            bit.SetStartColor(CurrentCarManager.Instance.GetCurrentCarDefinition().destroyColor);
        }

        // free the track
        GetCurrentPlatform().tracks[carMovement.parkingSpaceIndex].isHeadedTo = false;
        // Both flags are cleared, returning the track to the free state.
        GetCurrentPlatform().tracks[carMovement.parkingSpaceIndex].isTaken = false;

        GameObject explosion = Instantiate(explosionPrefab, carMovement.transform.position, carMovement.transform.rotation, ragdollParent);
        Destroy(explosion, 3f);

        foreach (Rigidbody body in bodies)
        {
            body.AddExplosionForce(explosionForce, carMovement.gameObject.transform.position, 1f, 3f);
        }

        FlashFadeIn(Color.red, 0.4f, 1f);

        Destroy(carMovement.gameObject);
        ragdolls.Add(ragdoll);

        sfxSource.PlayOneShot(boom);

        // Detached so this handler is not called again for the same car.
        carMovement.onCrash = null;
        DOTween.Kill(GetCurrentPlatform().platform.transform);

        if (carCount <= 0)
        {
            LoseGame();
        }

        // A crash ends the current coin chain.
        currentParkingPoints = 0;
    }

    public void FlashFadeIn(Color bgColor, float time, float initialAlpha = 1f)
    {
        // Shows fadeInScreen in bgColor at initialAlpha, then fades it to transparent over time
        // seconds and hides it. Killing the previous fade first lets a new flash replace one in
        // progress.
        fadeInScreen.color = new Color(bgColor.r, bgColor.g, bgColor.b, initialAlpha);
        fadeInScreen.gameObject.SetActive(true);

        DOTween.Kill(fadeInScreen);
        fadeInScreen.DOFade(0f, time).OnComplete(() =>
        {
            fadeInScreen.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// The sign rises from signFirstPos, stays a moment and hides; a new sign replaces one still
    /// showing.
    /// </summary>
    private void ShowSign(string text)
    {
        if (showSignSequence != null)
        {
            showSignSequence.Kill();
        }

        parkText.text = text;
        parkPanel.gameObject.SetActive(true);
        parkText.gameObject.SetActive(true);
        parkPanel.transform.localPosition = signFirstPos;

        // The sign rises 60 units in 0.4 s and holds for 1 s. A killed sequence skips its
        // OnComplete, which is why each call re-activates and repositions the panel itself.
        showSignSequence = DOTween.Sequence();
        showSignSequence.Append(parkPanel.transform.DOLocalMoveY(signFirstPos.y + 60f, 0.4f).SetEase(Ease.OutBack));
        showSignSequence.AppendInterval(1f);
        showSignSequence.OnComplete(() =>
        {
            parkPanel.gameObject.SetActive(false);
            parkText.gameObject.SetActive(false);
        });
    }

    public void FinishParking()
    {
        // The next level is activeLevel + 1, or 0 when activeLevel is 60; for example 7 becomes 8.
        // The U key in Update calls this directly, bypassing the parking count.
        newActiveLevel = 0;

        if (activeLevel != 60)
        {
            newActiveLevel = activeLevel + 1;
        }

        ShowSign("Nice!");
        GetCurrentPlatform().AnimatePlatform();

        // Stopping a running WinGame first means a second call restarts the win sequence instead
        // of loading twice.
        if (winLevelRoutine != null)
        {
            StopCoroutine(winLevelRoutine);
        }

        winLevelRoutine = WinGame(false);
        StartCoroutine(winLevelRoutine);
    }

    private void OnCarFinished(TracksMovement carMovement)
    {
        // Handler for a car's finishedMovement: it parks the car on its track, marks the track
        // taken, reports progress, may finish the level and pays coins for chains.
        isCarDriving = false;
        carsInLevel--;

        // park the car on its track
        GetCurrentPlatform().tracks[carMovement.parkingSpaceIndex].GetComponent<Renderer>().material = parkingTaken;
        // Parented to its track so it moves with the platform, and made kinematic so physics no
        // longer pushes it.
        carMovement.gameObject.transform.parent = GetCurrentPlatform().tracks[carMovement.parkingSpaceIndex].gameObject.transform;
        carMovement.gameObject.GetComponent<Rigidbody>().isKinematic = true;
        carMovement.gameObject.GetComponentInChildren<Animator>().SetTrigger("Death");

        sfxSource.PlayOneShot(carparked, 0.7f);

        GetCurrentPlatform().tracks[carMovement.parkingSpaceIndex].isHeadedTo = false;
        GetCurrentPlatform().tracks[carMovement.parkingSpaceIndex].isTaken = true;

        // Only non-final parks show a count: with numberOfParkings 3, the first two show "1/3" and
        // "2/3", and the third gets "Nice!" from FinishParking instead.
        if (parkingsSecured + 1 < LevelSettings.Instance.levels[LevelSettings.Instance.currentLevel % LevelSettings.Instance.levels.Count].numberOfParkings)
        {
            ShowSign((parkingsSecured + 1) + "/" + LevelSettings.Instance.levels[LevelSettings.Instance.currentLevel % LevelSettings.Instance.levels.Count].numberOfParkings);
        }

        // report level progress
        float progress = (float)(parkingsSecured + 1) / LevelSettings.Instance.levels[LevelSettings.Instance.currentLevel % LevelSettings.Instance.levels.Count].numberOfParkings;
        // Computed before parkingsSecured is incremented; the second park of 3 reports 2 / 3 =
        // 0.667.
        LevelInfoManager.Instance.ReportProgress(progress, activeLevel);

        parkingsSecured++;

        Vector3 carPos = carMovement.gameObject.transform.localPosition;
        carPos.y = 2.699999f;
        // Pins the car's height relative to its track to a fixed value.
        carMovement.gameObject.transform.localPosition = carPos;

        SetLight(0);

        // The level ends on the park that reaches numberOfParkings.
        if (parkingsSecured >= LevelSettings.Instance.levels[LevelSettings.Instance.currentLevel % LevelSettings.Instance.levels.Count].numberOfParkings)
        {
            FinishParking();
        }

        // reward coins for parking several cars in one tap
        if (isTapDown)
        {
            currentParkingPoints++;

            if (currentParkingPoints > 1)
            {
                // From the second car parked in one tap, coins are 2 to the chain length: 2 cars
                // give 4, 3 give 8, 7 give 128, and longer chains stay capped at 128.
                int coins = (int)Math.Pow(2, currentParkingPoints);

                if (coins > 128)
                {
                    coins = 128;
                }

                EffectsManager.Instance.CreateCoin(carMovement.transform.position, coins);
            }
        }

        isCarWaiting = false;
    }

    private void SetArrowAtEmptyTrack()
    {
        // Shows the arrow when GetEmptyTrack returns an index above -1 and hides it otherwise.
        int emptyTrack = GetCurrentPlatform().GetEmptyTrack();

        if (emptyTrack > -1)
        {
            EffectsManager.Instance.arrowImage.gameObject.SetActive(true);
        }
        else
        {
            EffectsManager.Instance.arrowImage.gameObject.SetActive(false);
        }
    }

    private void SpawnCar()
    {
        // Creates the selected car at carStartPos and records it in presentCars; with no empty
        // track it only logs.
        int emptyTrack = GetCurrentPlatform().GetEmptyTrack();

        if (emptyTrack == -1)
        {
            Debug.Log("No empty track!");
            return;
        }

        currentCar = Instantiate(CurrentCarManager.Instance.GetCurrentCarPrefab(), GetCurrentPlatform().carStartPos.transform.position, GetCurrentPlatform().carStartPos.transform.rotation);
        presentCars.Add(currentCar);
        isCarWaiting = true;
    }

    private void DriveCar()
    {
        // Called right after SpawnCar in the same frame, so currentCar is the car just made.
        isCarDriving = true;
        carsInLevel++;

        currentCarMovement = currentCar.GetComponent<TracksMovement>();
        currentCarMovement.finishedMovement += OnCarFinished;
        currentCarMovement.onCrash += OnCarCrashed;

        int emptyTrack = GetCurrentPlatform().GetEmptyTrack();

        if (emptyTrack == -1)
        {
            Debug.Log("No empty track!");
            return;
        }

        currentCarMovement.track = GetCurrentPlatform().tracks[emptyTrack];
        currentCarMovement.parkingSpaceIndex = emptyTrack;
        // Flagged as headed-to before the car arrives; OnCarFinished and OnCarCrashed clear the
        // flag.
        GetCurrentPlatform().tracks[emptyTrack].isHeadedTo = true;

        if (queueRoutine != null)
        {
            StopCoroutine(queueRoutine);
        }

        queueRoutine = CarQueue();
        StartCoroutine(queueRoutine);

        SetArrowAtEmptyTrack();
    }

    private IEnumerator CarQueue()
    {
        // Shifts the visible queue once per spawn and adds a fresh car at slot 0 after 0.25 s.
        // With two slots, [A at 0, B at 1] becomes [A, C] on the first run (B destroyed, A moved
        // to slot 1), then [C, D] on the second (A destroyed, C moved up). The first run needs at
        // least two queued cars.
        GameObject lastCar = GetCurrentPlatform().carQueue[0];

        if (queueIteration > 0)
        {
            if (GetCurrentPlatform().carQueue.Count > 1)
            {
                DOTween.Kill(GetCurrentPlatform().carQueue[1].transform);
                GetCurrentPlatform().carQueue[1].transform.DOMove(initialCarSpawn, 0.25f);
                GetCurrentPlatform().carQueue.Remove(lastCar);
                Destroy(lastCar);
            }
        }
        else
        {
            lastCar = GetCurrentPlatform().carQueue[1];
            GetCurrentPlatform().carQueue.Remove(lastCar);
            Destroy(lastCar);
            GetCurrentPlatform().carQueue[0].transform.DOMove(initialCarSpawn, 0.25f);
        }

        queueIteration++;

        // Gives the move tween its 0.25 s before the new car appears; it uses slot 0's position
        // with the last slot's rotation.
        yield return new WaitForSeconds(0.25f);

        // add a new car at the end of the queue
        GameObject queueCar = Instantiate(CurrentCarManager.Instance.GetCurrentCarPrefab(), GetCurrentPlatform().carStartQueuePositions[0].position,
            GetCurrentPlatform().carStartQueuePositions[GetCurrentPlatform().carStartQueuePositions.Length - 1].rotation, carQueueParent);
        GetCurrentPlatform().carQueue.Add(queueCar);
    }
	
	public void ShowMainMenu(bool animate = false)
	{
        // Does nothing while the lose panel is up. With animate false (as in Start), the camera
        // snaps to cameraMenuPos. With animate true, the settings button punches and the menu
        // fades in over the overlay, but the camera stays where it is.
        if (losePanel.activeSelf)
        {
            return;
        }

		if (animate)
		{
			settingsButton.transform.localScale = Vector2.one;
			settingsButton.transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.2f);
		}

        mainMenuPanel.gameObject.SetActive(true);
        shopPanel.gameObject.SetActive(false);
        shopPanel.transform.position = shopOutsidePos.position;
        mainOverlayPanel.gameObject.SetActive(false);
        coinsParent.gameObject.SetActive(false);

		if (!animate)
		{
			mainMenuPanel.GetComponent<CanvasGroup>().alpha = 1;

			playerCamera.transform.position = cameraMenuPos.transform.position;
			playerCamera.transform.rotation = cameraMenuPos.transform.rotation;
		}
		else
		{
			mainMenuPanel.GetComponent<CanvasGroup>().alpha = 0;
			mainMenuPanel.GetComponent<CanvasGroup>().DOFade(1,0.6f);

			mainOverlayPanel.gameObject.SetActive(true);
			settingsButton.GetComponent<AudioSource>().Play();
			mainOverlayPanel.GetComponent<CanvasGroup>().alpha = 1;
			mainOverlayPanel.GetComponent<CanvasGroup>().DOFade(0,0.6f).OnComplete(() => 
			{
				mainOverlayPanel.gameObject.SetActive(false);
			});
		}
	}

    public void ShowMessageUI(String text, Transform parentObject, Vector3 initialPos)
    {
        // The prefab needs a CanvasGroup and a child Text. The message floats 220 units up while
        // fading over 2.3 s and is destroyed at the end.
        GameObject textMessage = Instantiate(textMessagePrefab, initialPos, Quaternion.identity, parentObject);
        textMessage.GetComponentInChildren<Text>().text = text;
        textMessage.GetComponent<CanvasGroup>().DOFade(0f, 2.3f).SetEase(Ease.InCubic);

        textMessage.transform.DOLocalMoveY(textMessage.transform.localPosition.y + 220.0f, 2.3f).OnComplete(() =>
        {
            Destroy(textMessage);
        });
    }

    public void UpdateShopList()
    {
        // Each button needs children named "Cars Text" and "Car Background", with "Car Sprite"
        // under the background, and the avaialableCars lookup needs an entry for each button.
        for(int i = 0; i < carButtons.Count; ++i)
        {
            //get buttons
            Text itemText = carButtons[i].gameObject.transform.Find("Cars Text").GetComponent<Text>();
            Image itemBg = carButtons[i].gameObject.transform.Find("Car Background").GetComponent<Image>();
            Image car = itemBg.gameObject.transform.Find("Car Sprite").GetComponent<Image>();

            //get state to set button
            bool isAvailable = false;
            if(i < CurrentCarManager.Instance.avaialableCars.Count)
            {
                isAvailable = CurrentCarManager.Instance.avaialableCars[i].wasBought;
                if(CurrentCarManager.Instance.avaialableCars[i].cost == 0)
                {
                    // A car with cost 0 counts as available even if never bought.
                    isAvailable = true;
                }
            }

            //update state
            itemText.text = (isAvailable ? CurrentCarManager.Instance.avaialableCars[i].name : CurrentCarManager.Instance.avaialableCars[i].name);
            // The selected carIndex gets activeCarBgColor whatever its state; for example, an
            // unselected free car gets inactiveCarBgColor and an unbought priced one gets
            // unavailableCarBgcolor.
            itemBg.color = i == CurrentCarManager.Instance.carIndex ? activeCarBgColor : (isAvailable ? inactiveCarBgColor : unavailableCarBgcolor);
            car.color = Color.white;
        }
    }

	public void ReturnToMenu()
	{
        mainMenuPanel.gameObject.SetActive(true);
        // The menu returns at once while the shop slides out over 0.6 s and is deactivated when it
        // arrives.
        shopPanel.transform.DOMove(shopOutsidePos.position, 0.6f).SetEase(Ease.InOutQuad).OnComplete(() =>
        {
            shopPanel.gameObject.SetActive(false);
        });
        coinsParent.gameObject.SetActive(false);
        DOTween.Kill(carsReturnButton);

		sfxSource.PlayOneShot(click);

        carsReturnButton.transform.localScale = Vector2.one;
		carsReturnButton.transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.2f);
	}

    public void ChangeCar()
    {
        // Refreshed before the slide so the shop opens with current states.
        UpdateShopList();

        shopPanel.transform.position = shopOutsidePos.position;
        shopPanel.gameObject.SetActive(true);
        shopPanel.transform.DOMove(shopInsidePos.position, 0.6f).SetEase(Ease.InOutQuad);
        DOTween.Kill(carsButton);

		sfxSource.PlayOneShot(click);

        carsButton.transform.localScale = Vector2.one;
        carsButton.transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.2f);
    }

    public void ClickCarButton(int index)
    {
        // Checked against carButtons only.
        if(index < 0 || index >= carButtons.Count)
        {
            return;
        }

        Button carButton = carButtons[index];

        //get car info
        CarDefinition carDef = CurrentCarManager.Instance.avaialableCars[index];

        //check if we can buy
        if (!carDef.wasBought && (carDef.cost > 0))
        {
            //try buy
            if(CurrentCarManager.Instance.TryConfirmPurchase(carDef.cost))
            {
                //set as bought
                CurrentCarManager.Instance.SetCarBought(index,true);

                //play sfx
                sfxSource.PlayOneShot(carparked);
                DOTween.Kill(carButton);
                carButton.GetComponent<AudioSource>().Play();

                //animate
                carButton.transform.localScale = Vector2.one;
                carButton.transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.2f);

                CurrentCarManager.Instance.carIndex = index;
            }
            else
            {
                //play not enouth ui popup
                ShowMessageUI("You need " + carDef.cost + " coins.", carButton.transform, carButton.transform.position);
            }
            //update ui
            UpdateShopList();
            return;
        }       
        //set car index in case we dont need to buy car
        CurrentCarManager.Instance.carIndex = index;

        DOTween.Kill(carButton);
        carButton.GetComponent<AudioSource>().Play();
        carButton.transform.localScale = Vector2.one;
        carButton.transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.2f);

        //update ui
        UpdateShopList();
    }

	public void HideMainMenu()
	{

		// Starts play from the menu: the menu fades out, the overlay fades in and the coin display
		// appears.
		DOTween.Kill(playButton);
		playButton.GetComponent<AudioSource>().Play();
		playButton.transform.localScale = Vector2.one;
		playButton.transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.2f);

		
        coinsParent.gameObject.SetActive(true);
        mainMenuPanel.GetComponent<CanvasGroup>().alpha = 1f;
        mainMenuPanel.gameObject.SetActive(true);
        mainMenuPanel.GetComponent<CanvasGroup>().DOFade(0f, 0.6f).OnComplete(() =>
        {
			mainMenuPanel.gameObject.SetActive(false);
		});
        shopPanel.gameObject.SetActive(false);

		mainOverlayPanel.gameObject.SetActive(true);
		mainOverlayPanel.GetComponent<CanvasGroup>().alpha = 0;
		mainOverlayPanel.GetComponent<CanvasGroup>().DOFade(1,0.6f);

		// Only the first call tweens the camera from the menu view to the platform over 2 s,
		// locking input with isCameraMoving. Later menus opened with animate true leave the camera
		// at the platform.
		if (gameStartIndex == 0)
		{
			isCameraMoving = true;
			Camera.main.transform.DOMove(GetCurrentPlatform().cameraPos.position, 2f);
			Camera.main.transform.DORotateQuaternion(GetCurrentPlatform().cameraPos.rotation, 2f).OnComplete(() =>
        	{
				isCameraMoving = false;
				SetArrowAtEmptyTrack();
			});
		}

		gameStartIndex++;
	}

	// ui functions
    private void UpdateMusicButton()
    {
        // AudioListener.volume is global, so turning music off mutes sound effects too.
        musicButton.sprite = musicOn ? musicOnSprite : musicOffSprite;

        if(musicOn){
            AudioListener.volume = 1;
        }else{
            AudioListener.volume = 0;
        }
    }

	public void SwitchMusic()
	{
		musicOn = !musicOn;
		UpdateMusicButton();

		DOTween.Kill(musicButton);
		musicButton.GetComponent<AudioSource>().Play();
		musicButton.transform.localScale = Vector2.one;
		musicButton.transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.2f);

		// Saved under the key Start reads.
		PlayerPrefs.SetInt("Audio", musicOn ? 1 : 0);
	}

	private void SetLight(int type)
	{
		// Type 0 lights red and type 1 lights green; other values change nothing. Update calls
		// this every frame it passes its gates, with 1 while a tap is held.
		if (type == 0)
		{
			greenLight.DisableKeyword("_EMISSION");
			redLight.EnableKeyword("_EMISSION");
			GetCurrentPlatform().spotlight.color = Color.red;
		}

		if (type == 1)
		{
			greenLight.EnableKeyword("_EMISSION");
			redLight.DisableKeyword("_EMISSION");
			GetCurrentPlatform().spotlight.color = Color.green;
		}
	}

	private void UpdateTimer()
	{
		// update timer when we visit a new level
		int minutes = Mathf.FloorToInt(timeInGame / 60F);
		// Rounding can give 60 seconds: 119.6 s gives minutes 1 and seconds 60, which rolls over
		// to "02:00".
		int seconds = Mathf.RoundToInt(timeInGame % 60);

		if (seconds == 60)
		{
			seconds = 0;
			minutes++;
		}

		string s = minutes.ToString("00") + ":" + seconds.ToString("00");

		timer.text = s;
	}

    public void ShopLogoPress()
    {

        shopClicks++;
        // The eleventh press adds 10000 to points and restarts the count.
        if (shopClicks > 10)
        {
            shopClicks = 0;
            shopImage.transform.localScale = Vector3.one;
            DOTween.Kill(shopImage.transform);
            shopImage.transform.DOPunchScale(new Vector3(0.06f, 0.06f, 0.06f), 0.5f);
            Debug.Log("Add Money");
            
            CurrentCarManager.Instance.points += 10000;
        }
    }
    public void LogoPress()
    {

        logoClicks++;
        // The eleventh press calls ResetPlayer and restarts the count.
        if (logoClicks > 10)
        {
            logoClicks = 0;
            logoImage.transform.localScale = Vector3.one;
            DOTween.Kill(logoImage.transform);
            logoImage.transform.DOPunchScale(new Vector3(0.06f, 0.06f, 0.06f), 0.5f);
            Debug.Log("Reset Game");
            ResetPlayer();
        }

    }

    public void ResetPlayer()
    {
        // Resets the saved progress and the car selection; the level already in the scene is not
        // rebuilt, so the saved level 0 applies from the next Start.
        PlayerPrefs.SetInt("Level", 0);
        PlayerPrefs.SetInt("Bolt", 0);
        CurrentCarManager.Instance.carIndex = 0;
        CurrentCarManager.Instance.points = CurrentCarManager.StartingMoney;
        CurrentCarManager.Instance.ResetBoughtCars();
    }
    public void GetAd()
    {
    }
    private void Update()
    {
        // The Y and U keys are read before the ad and pause checks, so they work in menus and
        // while paused.
        if (Input.GetKeyDown(KeyCode.Y))
        {
            ResetPlayer();
        }

        if (Input.GetKeyDown(KeyCode.U))
        {
            FinishParking();
        }
        // skip game input while a video ad is playing
        if (TapJoyAdVideo.Instance.isAdPlaying)
        {
            return;
        }

		if (gamePaused || isCameraMoving) return;
		if (mainMenuPanel.gameObject.activeSelf) return;

        // A press over UI cancels the held tap and the coin chain so button taps don't spawn cars.
        // The no-argument call checks the mouse pointer, so the loop below repeats the check for
        // each touch id.
        if (EventSystem.current.IsPointerOverGameObject()) 
        {
            isTapDown = false;
            currentParkingPoints = 0;
            return;
        }

        foreach (Touch t in Input.touches)
        {
            int index = t.fingerId;
            if (EventSystem.current.IsPointerOverGameObject (index)) 
            {
                isTapDown = false;
                currentParkingPoints = 0;
                return;
            }
        }

        // The engine loop plays while a car is driving and stops when none is.
        if (carsInLevel > 0 && !source.isPlaying)
        {
            source.Play();
        }
        
        if (carsInLevel <= 0 && source.isPlaying)
        {
            source.Stop();
        }

        // The clock advances only on frames that got past the gates above.
        timeInGame += Time.deltaTime;
        UpdateTimer();

        if (Input.GetMouseButtonDown(0))
        {
            firstTap = Time.time;
            
            isTapDown = true;
            currentParkingPoints = 0;
        }

        if (Input.GetMouseButtonUp(0))
        {
            isTapDown = false;
            currentParkingPoints = 0;
        }

        // The barricade stays open exactly while the tap is held.
        GetCurrentPlatform().barricadeAnimator.SetBool("IsOpen", isTapDown);
     

		if (isTapDown)
		{
            SetLight(1);

            // With spawnCarEvery 0.3 and the last spawn at 10.0 s, the next car comes on the first
            // held frame after 10.3 s, provided carCount is above 0 and a track is free. SpawnCar
            // and DriveCar then run in the same frame.
            if (carCount > 0 && Time.time > lastCarSpawn + spawnCarEvery && GetCurrentPlatform().GetEmptyTrack() > -1)
			{
				lastCarSpawn = Time.time;
				SpawnCar();
				DriveCar();
			}
        }
        else
        {
            SetLight(0);
        }
    }
}
