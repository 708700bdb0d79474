/*
 * Runs the game's scripted flow from one persistent manager. At start it either plays the title
 * camera path and logo or goes straight to game music. It then shows the crystal-shatter story,
 * waits for Jump, and hands control to the player. It also runs the kart race from setup through
 * the timed laps and the result, ducks music under jingles, applies or reverts pending graphics
 * options, and plays the final crystal-restored sequence, after which Jump reloads the scene. Most
 * steps are coroutines on timed waits that toggle shared flags such as canPause, canPassStory and
 * canRestartGame, which Update reads each frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using EleckTek;
using TeamUtility.IO;
using PathologicalGames;


/// <summary>
/// This class manages gameplay operations for the game and is a singleton
/// </summary>
public class GameManager : MonoBehaviour
{
	/// <summary>
	/// Backing field for the instance property, filled lazily by its getter.
	/// </summary>
	private static GameManager _instance;


	[Header("Title Segment")]
	[SerializeField]
	private bool showTitleSequence = true;

	[Header("Music Assignments")]
	[SerializeField]
	private AudioClip titleMusic;
	[SerializeField]
	private AudioClip gameMusic;
	[SerializeField]
	private AudioClip raceMusic;




	/// <summary>
	/// Set true by Start when the title sequence runs and cleared when ShowStory begins.
	/// </summary>
	[HideInInspector]
	public bool showingTitle;
	[SerializeField]
	private CameraPathAnimator titlePath;
	[SerializeField]
	private GameObject titleCrystal;
	[SerializeField]
	private GameObject brokenCrystal;
	[SerializeField]
	private AudioClip preShatterSound;
	[SerializeField]
	private AudioClip crystalShatterSound;
	[TextArea(4, 10)]
	public string storyText;
	/// <summary>
	/// While true, a Jump press in Update starts StartGame; Update clears it first so one press
	/// starts the game only once.
	/// </summary>
	[HideInInspector]
	public bool canPassStory;



	[Header("Game Complete Segment")]
	[SerializeField]
	private GameObject finalBrokenCrystal;
	[SerializeField]
	private GameObject finalCrystal;
	[SerializeField]
	private AudioClip crystalRestoredSound;
	[SerializeField]
	private CameraPathAnimator finalSequencePath;
	[TextArea(4, 10)]
	public string gameCompleteText;
	/// <summary>
	/// While true, a Jump press resets LeanTween, destroys the object tagged GameManager and
	/// reloads the current scene.
	/// </summary>
	[HideInInspector]
	public bool canRestartGame;



	[HideInInspector]
	public int currentCoins;
	[HideInInspector]
	public int platinumCoins;
	[Header("Crystals")]
	[HideInInspector]
	public int currentCrystals;
	[SerializeField]
	private AudioClip crystalJingle;
	/// <summary>
	/// Number of jingles still sounding; the volume below is captured only when this count goes
	/// from 0 to 1.
	/// </summary>
	private int jinglesPlaying;
	private float musicVolumeBeforeJingles;



	[Header("Race Configuration")]
	public float raceTimeToBeat = 60.0f;
	/// <summary>
	/// Cleared after the first qualifying race, so the race crystal is won only once; later fast
	/// finishes tell the UI false.
	/// </summary>
	private bool canSpawnRaceCrystal = true;
	[HideInInspector]
	public bool hasKartPart;
	[HideInInspector]
	public bool raceStarted;
	public int totalLaps = 4;
	[HideInInspector]
	public int currentLap = 1;
	[HideInInspector]
	public float raceTime = 0.0f;
	public GameObject[] raceCheckpoints;
	[HideInInspector]
	public int nextCheckpoint = 0;
	[SerializeField]
	private GameObject raceCrystal;
	public AudioClip failedJingle;
	[SerializeField]
	private GameObject raceSpawnParticles;
	[SerializeField]
	private AudioClip raceSpawnSound;
	public GameObject raceGateLeft;
	public GameObject raceGateRight;



	[HideInInspector]
	public float sfxLevel = 1;
	[HideInInspector]
	public float musicLevel = 1;
	/// <summary>
	/// The temp fields below hold pending option-menu values; ApplyCurrentGraphicsSettings copies
	/// them into the live fields, and RevertGraphicsQualitySettings copies the live fields back
	/// into them.
	/// </summary>
	[HideInInspector]
	public bool settingHaveChangedFromOriginal;
	[HideInInspector]
	public bool runInFullscreen;
	[HideInInspector]
	public bool tempRunInFullscreen;
	[HideInInspector]
	public float resolutionScrollbar;
	[HideInInspector]
	public float tempResolutionScrollbar;
	[HideInInspector]
	public int resolutionSelected;
	[HideInInspector]
	public int tempResolutionSelected;
	[Header("Resolution Settings")]
	public int[] resolutionX;
	public int[] resolutionY;
	[HideInInspector]
	public bool canPause = true;
	private bool gamePaused;
	[HideInInspector]
	public bool optionsMenuOpen;














	#region Single Creation

	public static bool isActive { get { return _instance != null; } }
	/// <summary>
	/// Returns the cached manager, else finds one in the scene, else creates one on a new
	/// GameObject that persists across scene loads.
	/// </summary>
	public static GameManager instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(GameManager)) as GameManager;

				if (_instance == null)
				{
					GameObject go = new GameObject("GameManager");

					// Make it persist between scenes
					DontDestroyOnLoad(go);

					_instance = go.AddComponent<GameManager>();
				}
			}

			return _instance;
		}
	}

	#endregion

	// Use this for initialization
	void Start()
    {
		// Hides the race, broken and final crystals so that only the sequences below reveal them.
		raceCrystal.SetActive(false);
		brokenCrystal.SetActive(false);
		finalCrystal.SetActive(false);


	if(showTitleSequence)
    {
			canPause = false;
			showingTitle = true;

			StartCoroutine(TitleSequence());
        }
        else
        {
            // Without a title, game music crossfades in over 0.5 s and pausing stays at its
            // default of true.
            UpdateMusic(gameMusic, 0.5f);
        }


	}

    /// <summary>
    /// Clears the paused state and tells both the UI and the pause controller to leave pause mode.
    /// </summary>
    public void TogglePauseOff()
    {
		gamePaused = false;
		Camera.main.GetComponent<UIManager>().TogglePause(false);
		GetComponent<EleckTek.PauseController>().DeactivatePauseProtocol();
	}

    // Update is called once per frame
    void Update()
    {
		// Both branches test the same button press, but gamePaused chooses one, so a single press
		// toggles pause exactly once.
		if (canPause && !optionsMenuOpen)
		{
			if (InputManager.GetButtonDown("Pause", TeamUtility.IO.PlayerID.One) && !gamePaused)
			{
				gamePaused = true;
				Camera.main.GetComponent<UIManager>().TogglePause(true);
				GetComponent<EleckTek.PauseController>().ActivatePauseProtocol();
			}

			else if (InputManager.GetButtonDown("Pause", TeamUtility.IO.PlayerID.One) && gamePaused)
			{
				TogglePauseOff();
			}
		}

		if (canPassStory && InputManager.GetButtonDown("Jump", TeamUtility.IO.PlayerID.One))
		{
			
			canPassStory = false;
			StartCoroutine(StartGame());
		}

		if(canRestartGame && InputManager.GetButtonDown("Jump", TeamUtility.IO.PlayerID.One))
        {
			LeanTween.reset();
			Destroy(GameObject.FindGameObjectWithTag("GameManager"));
			Application.LoadLevel(Application.loadedLevel);
        }


		// The timer only advances while the race runs and the game is not paused, so pausing stops
		// the clock.
		if(raceStarted && !gamePaused)
		{
			raceTime += Time.deltaTime;
		}
	}





    /// <summary>
    /// Closes the gates, moves the camera and control to the kart, resets the lap, checkpoint and
    /// timer, and tells the UI to start the race. The timer stays still until StartRace sets
    /// raceStarted.
    /// </summary>
    public void InitializeKartRace()
    {
		KartController kart = GameObject.FindGameObjectWithTag("Kart").GetComponent<KartController>();
		PlayerMove player = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerMove>();
		CameraFollow camFollow = Camera.main.GetComponent<CameraFollow>();


		raceGateLeft.GetComponent<Animator>().SetBool("Open", false);
		raceGateRight.GetComponent<Animator>().SetBool("Open", false);

		player.disableControl = true;
		canPause = false;
		player.GetComponent<Health>().ToggleRenderer(false);
		kart.playerModel.SetActive(true);
		kart.kartSource.enabled = true;
		kart.kartSource.Play();
		camFollow.target = kart.transform;
		camFollow.kartMode = true;
		UpdateMusic(raceMusic, 2.0f);

		raceTime = 0.0f;
		currentLap = 1;
		nextCheckpoint = 0;

		camFollow.GetComponent<UIManager>().CallRaceStart();
    }




    /// <summary>
    /// Starts the timer and lets the kart drive.
    /// </summary>
    public void StartRace()
    {
		raceStarted = true;
		GameObject.FindGameObjectWithTag("Kart").GetComponent<KartController>().canDrive = true;
		canPause = true;
    }



    /// <summary>
    /// Stops the timer at once so the CompleteRace check below sees the final time.
    /// </summary>
    public void FinishRace()
    {
		raceStarted = false;
		canPause = false;
		StartCoroutine(CompleteRace());
    }




    /// <summary>
    /// Timeline: the gates open and the result is shown, then the crystal appears 0.5 s later if
    /// won, the player leaves the kart 4 s after that, kart particles follow 0.5 s later, and the
    /// kart is reset 0.15 s after those, about 5.15 s in all before pausing returns.
    /// </summary>
    private IEnumerator CompleteRace()
    {
		KartController kart = GameObject.FindGameObjectWithTag("Kart").GetComponent<KartController>();
		PlayerMove player = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerMove>();
		CameraFollow camFollow = Camera.main.GetComponent<CameraFollow>();

		raceGateLeft.GetComponent<Animator>().SetBool("Open", true);
		raceGateRight.GetComponent<Animator>().SetBool("Open", true);
		
		kart.canDrive = false;
		// A win needs raceTime <= raceTimeToBeat, so 59.8 s against 60 qualifies, and the crystal
		// must not be won yet. The same test is repeated below, and raceTime no longer advances,
		// so both agree.
		camFollow.GetComponent<UIManager>().CallRaceFinish(raceTime <= raceTimeToBeat && canSpawnRaceCrystal);

		yield return new WaitForSeconds(0.5f);

		if (raceTime <= raceTimeToBeat && canSpawnRaceCrystal)
		{
			raceCrystal.SetActive(true);
			camFollow.kartMode = false;
			camFollow.target = raceCrystal.transform;

			if(raceSpawnParticles)
			{
				Transform crystalParticles = PoolManager.Pools["PoolManager"].Spawn(raceSpawnParticles.transform, raceCrystal.transform.position, Quaternion.identity);
				// Despawns after the particle system's duration so the pooled instance goes back
				// to the pool.
				PoolManager.Pools["PoolManager"].Despawn(crystalParticles, crystalParticles.GetComponent<ParticleSystem>().duration);
			}

			if(raceSpawnSound)
			{
				SoundManager.PlaySFX(raceSpawnSound, true, 0, SoundManager.GetVolumeSFX() * 1, 1, raceCrystal.transform.position, null, SoundDuckingSetting.DoNotDuck, 0, 1);
			}

			canSpawnRaceCrystal = false;
		}

		yield return new WaitForSeconds(4);

		camFollow.kartMode = false;
		camFollow.target = player.transform;
		kart.kartSource.Stop();
		kart.kartSource.enabled = false;
		player.disableControl = false;
		player.transform.position = kart.exitTransform.position;
		player.transform.rotation = kart.exitTransform.rotation;
		player.GetComponent<Health>().ToggleRenderer(true);
		kart.playerModel.SetActive(false);

		UpdateMusic(gameMusic, 2.0f);

		yield return new WaitForSeconds(0.5f);

		if (kart.respawnParticles)
		{
			Transform kartParticles = PoolManager.Pools["PoolManager"].Spawn(kart.respawnParticles.transform, kart.transform.position, Quaternion.identity);
			PoolManager.Pools["PoolManager"].Despawn(kartParticles, kartParticles.GetComponent<ParticleSystem>().duration);
		}

		yield return new WaitForSeconds(0.15f);

		// Velocities are zeroed before the teleport so the kart keeps no momentum at its start
		// pose.
		kart.GetComponent<Rigidbody>().velocity = Vector3.zero;
		kart.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
		kart.transform.position = kart.startingPosition;
		kart.transform.rotation = kart.startingRotation;

		canPause = true;
	}





	/////////////////////////////////////////
	/// KART RACE PURPOSE
	/////////////////////////////////////////
	/// <summary>
	/// This function increments the player's lap count while kart racing and finishes the race after the last lap
	/// </summary>
	public void IncrementLap()
	{
		// With totalLaps 4, the first three calls raise currentLap to 4, and the fourth call
		// finishes the race.
		if (currentLap < totalLaps)
		{
			currentLap++;
		}

		else
		{
			FinishRace();
		}
	}




	/// <summary>
	/// Minutes are counted whole; 75.25 s gives "01:15:250", and 3725 s shows as "62:05:000".
	/// </summary>
	public string ConvertFloatToTime(float timeToUpdate)
    {
		TimeSpan t = TimeSpan.FromSeconds(timeToUpdate);
		// t.Seconds and t.Milliseconds are components of the time (0–59 and 0–999), while the
		// minutes come from the truncated total.
		string timeString = string.Format("{0:D2}:{1:D2}:{2:D3}",
						(int)t.TotalMinutes,
						t.Seconds,
						t.Milliseconds);

		return timeString;
	}

	public void IncrementCrystal()
    {
        PlayJingle(crystalJingle);
		currentCrystals++;
	}

    /// <summary>
    /// If jingle A starts at music volume 1, the music drops to 0.3. A jingle B that starts during
    /// A raises the count to 2 and keeps the stored 1. The end of A leaves the music at 0.3, and
    /// the end of B restores it to 1.
    /// </summary>
    public void PlayJingle(AudioClip clipToPlay)
    {
		// Music is lowered to 30% while jingles play and, when the last one ends, restored to the
		// volume it had before the first.
		if (jinglesPlaying++ == 0)
			musicVolumeBeforeJingles = SoundManager.GetVolumeMusic();
		SoundManager.SetVolumeMusic(musicVolumeBeforeJingles * 0.3f);
		// The music volume is read after the lowering, so the jingle plays at 0.3 times the
		// earlier music volume.
		SoundManager.PlaySFX(clipToPlay, true, 0, SoundManager.GetVolumeMusic() * 1, 1, transform.position, null, SoundDuckingSetting.DoNotDuck, 0, 1);
		float jingleLength = clipToPlay.length;
		StartCoroutine(JingleSequence(jingleLength, musicVolumeBeforeJingles));
	}

	/// <summary>
	/// Waits for the clip's length, then restores the music only if no other jingle is still
	/// counted.
	/// </summary>
	private IEnumerator JingleSequence(float waitTime, float originalVolume)
    {
		yield return new WaitForSeconds(waitTime);
		if (--jinglesPlaying == 0)
			SoundManager.SetVolumeMusic(originalVolume);
	}

	/// <summary>
	/// Starts title music, puts the camera on the path and locks the player. The path advances a
	/// single frame and is then held, and the logo sequence starts 1.5 s later.
	/// </summary>
	private IEnumerator TitleSequence()
    {
		UpdateMusic(titleMusic, 0.3f);
		UIManager ui = Camera.main.GetComponent<UIManager>();
		Camera.main.GetComponent<CameraFollow>().camOnPath = true;
		GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerMove>().disableControl = true;
		ui.ShowTitleCanvas();
		titlePath.Play();
		yield return new WaitForEndOfFrame();
		titlePath.Pause();
		yield return new WaitForSeconds(1.5f);
		ui.CallLogoSequence();
	}

    public void StartStorySequence()
    {
		StartCoroutine(ShowStory());
    }

	/// <summary>
	/// Stops the music, resumes the title path and moves to the game UI. After 1.5 s the crystal
	/// particles play, and 3 s later a 0.2 s white fade covers the swap from the intact crystal to
	/// the broken one.
	/// </summary>
	private IEnumerator ShowStory()
    {
		SoundManager.StopMusic();
		UIManager ui = Camera.main.GetComponent<UIManager>();
		showingTitle = false;
		titlePath.Play();
		ui.TransitionToGame();
		yield return new WaitForSeconds(1.5f);
		
		if(preShatterSound)
        {
			SoundManager.PlaySFX(preShatterSound, true, 0, SoundManager.GetVolumeSFX() * 1, 1, transform.position, null, SoundDuckingSetting.DoNotDuck, 0, 1);
        }
		
		titleCrystal.GetComponentInChildren<ParticleSystem>().Play();
		yield return new WaitForSeconds(3);

        ui.CallFade(0.2f, 0, Color.white);
		yield return new WaitForSeconds(0.2f);

		if(crystalShatterSound)
        {
			SoundManager.PlaySFX(crystalShatterSound, true, 0, SoundManager.GetVolumeSFX() * 1, 1, transform.position, null, SoundDuckingSetting.DoNotDuck, 0, 1);
		}

		if (failedJingle)
		{
			// The jingle uses the music volume, not the SFX volume.
			SoundManager.PlaySFX(failedJingle, true, 0, SoundManager.GetVolumeMusic() * 1, 1, transform.position, null, SoundDuckingSetting.DoNotDuck, 0, 1);
		}

		titleCrystal.SetActive(false);
		brokenCrystal.SetActive(true);
		brokenCrystal.GetComponentInChildren<ParticleSystem>().Play();
	}

    /// <summary>
    /// Fades to black over 1 s, then takes the camera off the path and turns its follow target 180
    /// degrees about world up around the target. The main canvas and game music follow, and control
    /// and pausing return 1 s later.
    /// </summary>
    private IEnumerator StartGame()
    {
		UIManager ui = Camera.main.GetComponent<UIManager>();
		CameraFollow cam = ui.GetComponent <CameraFollow>();
		ui.CallFade(1, 1, Color.black);
		yield return new WaitForSeconds(1);
		titlePath.Stop();
		cam.camOnPath = false;
		cam.followTarget.RotateAround(cam.target.position, Vector3.up, 180);
		ui.ToggleToMainCanvas();

		UpdateMusic(gameMusic, 2.0f);

		yield return new WaitForSeconds(1);

		GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerMove>().disableControl = false;
		
		canPause = true;
	}

    public void CallGameComplete()
    {
		StartCoroutine(GameComplete());
    }

	/// <summary>
	/// Hides the main UI and plays the final camera path. After 1.25 s the broken crystal's
	/// particles play, and 3 s later a white fade covers the swap to the restored crystal. One
	/// second after that the UI shows completion.
	/// </summary>
	private IEnumerator GameComplete()
    {
		UIManager ui = Camera.main.GetComponent<UIManager>();
		CameraFollow cam = ui.GetComponent<CameraFollow>();
		ui.mainCanvas.SetActive(false);
		cam.camPositionOverride = false;
		cam.camOnPath = true;
		
		finalSequencePath.Play();

		yield return new WaitForSeconds(1.25f);

		if(preShatterSound)
        {
			SoundManager.PlaySFX(preShatterSound, true, 0, SoundManager.GetVolumeSFX() * 1, 1, transform.position, null, SoundDuckingSetting.DoNotDuck, 0, 1);
		}
		finalBrokenCrystal.GetComponentInChildren<ParticleSystem>().Play();
		yield return new WaitForSeconds(3);
		ui.CallFade(0.2f, 0, Color.white);
		yield return new WaitForSeconds(0.2f);

		if(crystalRestoredSound)
        {
			SoundManager.PlaySFX(crystalRestoredSound, true, 0, SoundManager.GetVolumeSFX() * 1, 1, transform.position, null, SoundDuckingSetting.DoNotDuck, 0, 1);
		}

		finalBrokenCrystal.SetActive(false);
		finalCrystal.SetActive(true);
		yield return new WaitForSeconds(1);

		ui.GameComplete();
	}


	/// <summary>
	/// Plays the clip through a sound connection named "Music Manager", crossfading from the
	/// current track over crossfadeTime seconds.
	/// </summary>
	public void UpdateMusic(AudioClip newMusic, float crossfadeTime)
	{
		SoundConnection conn = SoundManager.CreateSoundConnection("Music Manager",  new AudioClip[] { newMusic });
		SoundManager.SetCrossDuration (crossfadeTime);
		SoundManager.PlayConnection(conn, false, 0);
	}

	/// <summary>
	/// Commits the pending values, applies the resolution chosen by index, and syncs the UI toggle
	/// and scrollbar to the committed state.
	/// </summary>
	public void ApplyCurrentGraphicsSettings()
	{
		settingHaveChangedFromOriginal = false;
		resolutionSelected = tempResolutionSelected;
		resolutionScrollbar = tempResolutionScrollbar;
		runInFullscreen = tempRunInFullscreen;
		Screen.SetResolution(resolutionX[resolutionSelected], resolutionY[resolutionSelected], runInFullscreen);
		UIManager mainUI = Camera.main.GetComponent<UIManager>();
		mainUI.fullscreenToggle.isOn = runInFullscreen;
		mainUI.resolutionScrollbar.value = resolutionScrollbar;
	}

	/// <summary>
	/// Discards pending changes by resetting the temp fields and the UI controls to the committed
	/// values.
	/// </summary>
	public void RevertGraphicsQualitySettings()
	{
		tempResolutionSelected = resolutionSelected;
		tempResolutionScrollbar = resolutionScrollbar;
		tempRunInFullscreen = runInFullscreen;
		UIManager mainUI = Camera.main.GetComponent<UIManager>();
		mainUI.fullscreenToggle.isOn = runInFullscreen;
		mainUI.resolutionScrollbar.value = resolutionScrollbar;
	}
}
