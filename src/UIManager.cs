/*
 * Runs the player-facing UI: the HUD counters and health bar, the dialog box with typed text and
 * yes/no choices, the race countdown and result banners, the full-screen fade, the
 * title/story/ending sequence, and the pause menu with its nested options panels. Awake caches the
 * player's Health and hides nearly every element. Update then polls that Health and
 * GameManager.instance each frame to refresh the counters. Most visible changes are LeanTween
 * scale or alpha tweens, each paired with a coroutine that waits the same duration before
 * deactivating objects or handing control back. Menu moves go through AnimateTransition, which
 * pauses KeyboardInputModule input during the tween, and through EventSystem selection, which puts
 * keyboard and gamepad focus on a button. Several GameManager flags (canPassStory, canPause,
 * canRestartGame, optionsMenuOpen) are set here to tell GameManager when the player may advance,
 * pause or restart.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// Needs a GameObject tagged "Player" with a Health component by Awake, and GameManager.instance to
/// exist by the first Update. Almost every serialized reference is dereferenced in Awake without a
/// null check, so each must be assigned in the inspector.
/// </summary>
public class UIManager : MonoBehaviour
{
    /// <summary>
    /// The fade mask's alpha drives every full-screen fade, while fadeImage supplies its colour.
    /// Fade, ShowTitleCanvas and InitialFade all activate the mask, tween its alpha and deactivate
    /// it again when they finish.
    /// </summary>
    [SerializeField] CanvasGroup fadeMask = null;
    [SerializeField] GameObject titleCanvas = null;
    [SerializeField] RawImage fadeImage = null;

    [SerializeField] [Header("Main Canvas Assignments")] EnergyBar healthBar = null;
    [SerializeField] TextMeshProUGUI healthCounter = null;
    [SerializeField] TextMeshProUGUI coinsCounter = null;
    [SerializeField] TextMeshProUGUI platinumCoinsCounter = null;
    [SerializeField] TextMeshProUGUI crystalsCounter = null;
    [SerializeField] GameObject dialogPanel = null;
    [SerializeField] TextMeshProUGUI dialogText = null;
    [SerializeField] GameObject dialogYes = null;
    [SerializeField] GameObject dialogNo = null;
[SerializeField] GameObject activationPrompt = null;
    /// <summary>
    /// AnimateCrystalsCollectedText activates and scales these objects in array order. Awake also
    /// reads element 0's parent as the container, so the array needs at least one element, and
    /// every letter should share that parent.
    /// </summary>
    [SerializeField] GameObject[] collectedTextLetters = null;
    [SerializeField] TextMeshProUGUI raceCountdown = null;
    [SerializeField] TextMeshProUGUI raceTimeDisplay = null;
    [SerializeField] TextMeshProUGUI raceLapCounter = null;
    [SerializeField] GameObject raceFinished = null;
    [SerializeField] GameObject raceFinishedSlow = null;
    [SerializeField] GameObject pausePanel = null;
    [SerializeField] [Header("Sound Effects")] AudioClip countdown = null;
    [SerializeField] AudioClip countdownGo = null;

    [SerializeField] [Header("Main Pause Panel Buttons")] GameObject resumeButton = null;
    [SerializeField] GameObject optionsButton = null;

    [Header("Options Object Panels")]
    [SerializeField] TextMeshProUGUI optionsTitle = null;
    [SerializeField] GameObject optionsPanel = null;
    [SerializeField] GameObject soundPanel = null;
    [SerializeField] GameObject graphicsPanel = null;
    [SerializeField] GameObject mapKeySubPanel = null;
    [SerializeField] GameObject mapKeyPromptPanel = null;
    [SerializeField] GameObject mapKeyKeyboardPanel = null;
    [SerializeField] GameObject mapKeyGamepadPanel = null;

    [SerializeField] [Header("Options Button Assignments")] GameObject closeOptionsButton = null;
    [SerializeField] GameObject soundButton = null;
    [SerializeField] GameObject graphicsButton = null;
    /// <summary>
    /// These two are public and read directly by ToggleFullscreen and ChangeResolution. Start
    /// forces the toggle unchecked.
    /// </summary>
    public Toggle fullscreenToggle = null;
    public Scrollbar resolutionScrollbar = null;
    [SerializeField] GameObject mapKeySubButton = null;
    [SerializeField] GameObject backFromSound = null;
    [SerializeField] GameObject backFromGraphics = null;
    [SerializeField] GameObject backFromMapKey = null;
    [SerializeField] GameObject keyboardMapButton = null;
    [SerializeField] GameObject gamepadMapButton = null;
    [SerializeField] GameObject backFromKeyboard = null;
    [SerializeField] GameObject backFromGamepad = null;

    /// <summary>
    /// Each input panel carries a RemapKey component. The Button_Map methods choose the keyboard
    /// panel when it is active in the hierarchy and otherwise fall back to the matching gamepad
    /// panel listed further down.
    /// </summary>
    [SerializeField] [Header("Input Window Assignments")] GameObject inputForwardPanel = null;
    [SerializeField] GameObject inputBackwardPanel = null;
    [SerializeField] GameObject inputLeftPanel = null;
    [SerializeField] GameObject inputRightPanel = null;
    [SerializeField] GameObject inputJumpPanel = null;
    [SerializeField] GameObject inputAttackPanel = null;
    [SerializeField] GameObject inputGlidePanel = null;
    [SerializeField] GameObject inputPoundPanel = null;
    [SerializeField] GameObject inputCamUpPanel = null;
    [SerializeField] GameObject inputCamDownPanel = null;
    [SerializeField] GameObject inputCamLeftPanel = null;
    [SerializeField] GameObject inputCamRightPanel = null;
    [SerializeField] GameObject inputXGamepadPanel = null;
    [SerializeField] GameObject inputYGamepadPanel = null;
    [SerializeField] GameObject inputJumpPadPanel = null;
    [SerializeField] GameObject inputAttackPadPanel = null;
    [SerializeField] GameObject inputGlidePadPanel = null;
    [SerializeField] GameObject inputPoundPadPanel = null;
    [SerializeField] GameObject inputCamXGamepadPanel = null;
    [SerializeField] GameObject inputCamYGamepadPanel = null;

    [Header("Title Sequence")]
    [SerializeField] GameObject titleLogo = null;
    [SerializeField] GameObject studioLogo = null;
    [SerializeField] TextMeshProUGUI titleStoryText = null;
    [SerializeField] GameObject pressEnterStoryPrompt = null;
    [SerializeField] GameObject endingAsterisk = null;
    [SerializeField] GameObject titleMenuPanel = null;
    [SerializeField] GameObject titleOptionsButton = null;
    [SerializeField] GameObject titleStartButton = null;

    [SerializeField] GameObject buildNumber = null;


    /// <summary>
    /// TypeDialogText and TypeTitleText set this to false when they start and to true when they
    /// finish. ShowFullDialogMessage also sets it to true, so other code can poll it to tell
    /// whether a message is still being typed.
    /// </summary>
    [HideInInspector] public bool finishedTypingDialog = false;
    /// <summary>
    /// Holds the exact enumerator started by UpdateDialogMessage, so that ShowFullDialogMessage can
    /// stop that running instance.
    /// </summary>
    IEnumerator typingRoutine = null;
    public EventSystem mainEventSystem = null;
    [Header("Canvas")]
    public GameObject mainCanvas = null;
    public GameObject optionsCanvas = null;

    /// <summary>
    /// Holds the health value seen on the previous frame. Update compares the current health
    /// against it so that the flip animation starts only on a frame where health changed.
    /// </summary>
    private float lastHealth = 0f;

    private Health playerHealth = null;

    void Awake()
    {
        // Initializers
        playerHealth = GameObject.FindGameObjectWithTag("Player").GetComponent<Health>();
        // Only the HUD starts visible: the main canvas and the three counter containers are turned
        // on. The options and title canvases are turned off and made non-interactable until
        // ShowTitleCanvas or an options toggle opens them.
        mainCanvas.SetActive(true);
        healthBar.gameObject.SetActive(true);
        coinsCounter.transform.parent.gameObject.SetActive(true);
        platinumCoinsCounter.transform.parent.gameObject.SetActive(true);
        crystalsCounter.transform.parent.gameObject.SetActive(true);
        optionsCanvas.SetActive(false);
        optionsCanvas.GetComponent<CanvasGroup>().interactable = false;
        titleCanvas.GetComponent<CanvasGroup>().interactable = false;
        titleCanvas.SetActive(false);

        fadeMask.alpha = 0f;
        fadeMask.gameObject.SetActive(false);

        titleMenuPanel.SetActive(false);

        dialogPanel.SetActive(false);
        activationPrompt.SetActive(false);
        dialogYes.SetActive(false);
        dialogNo.SetActive(false);
        // The letters' shared parent is switched on here while each letter is switched off. The
        // container is therefore ready, and letters appear only when AnimateCrystalsCollectedText
        // activates them.
        collectedTextLetters[0].transform.parent.gameObject.SetActive(true);
        for (int i = 0; i < collectedTextLetters.Length; i++)
        {
            collectedTextLetters[i].SetActive(false);
        }
        raceCountdown.gameObject.SetActive(false);
        raceTimeDisplay.gameObject.SetActive(false);
        raceLapCounter.gameObject.SetActive(false);
        raceFinished.SetActive(false);
        raceFinishedSlow.SetActive(false);

        pausePanel.SetActive(false);
        optionsPanel.SetActive(false);
        soundPanel.SetActive(false);
        graphicsPanel.SetActive(false);
        mapKeySubPanel.SetActive(false);
        mapKeyPromptPanel.SetActive(false);
        mapKeyKeyboardPanel.SetActive(false);
        mapKeyGamepadPanel.SetActive(false);
        // Clears any focused button so keyboard or gamepad input does nothing until a menu
        // explicitly selects one.
        mainEventSystem.SetSelectedGameObject(null);

        titleLogo.SetActive(false);
        studioLogo.SetActive(false);
        titleStoryText.gameObject.SetActive(false);
        pressEnterStoryPrompt.SetActive(false);
        endingAsterisk.SetActive(false);
        buildNumber.SetActive(false);

        // Seeding lastHealth with the starting value stops Update from treating the first frame as
        // a health change and playing the flip.
        lastHealth = playerHealth.currentHealth;
        healthCounter.text = playerHealth.currentHealth.ToString();
    }

    void Start()
    {
        // The bar covers 0 to originalHealth, and Update feeds it currentHealth. For example,
        // originalHealth 5 with currentHealth 3 shows the bar at three fifths.
        healthBar.valueMax = playerHealth.originalHealth;
        healthBar.valueMin = 0;
        fullscreenToggle.isOn = false;
    }

    void Update()
    {
        // Everything here is polled every frame rather than pushed by events. The counters
        // therefore track GameManager values without GameManager calling into this class.
        healthBar.valueCurrent = playerHealth.currentHealth;
        coinsCounter.text = GameManager.instance.currentCoins.ToString();
        platinumCoinsCounter.text = GameManager.instance.platinumCoins.ToString();
        crystalsCounter.text = GameManager.instance.currentCrystals.ToString();
        // The health text is only rewritten inside AnimateHealthNumber, so the number changes 0.4
        // s after the damage or heal. While the player is dead no animation starts and the counter
        // keeps its last shown value. If health changes on several frames in a row, a new flip
        // starts on each of those frames.
        if (playerHealth.currentHealth != lastHealth && !playerHealth.dead) // Do the health animation.
        {
            StartCoroutine(AnimateHealthNumber());
        }
        // Updated on every frame, whether or not an animation started, so one health change
        // triggers exactly one flip.
        lastHealth = playerHealth.currentHealth;
        // The race labels refresh only while the time display is active. RaceStart switches it on
        // and RaceFinish switches it off.
        if (raceTimeDisplay.gameObject.activeSelf)
        {
            raceTimeDisplay.text = "Race Time: " + GameManager.instance.ConvertFloatToTime(GameManager.instance.raceTime);
            raceLapCounter.text = "Lap: " + GameManager.instance.currentLap + " / " + GameManager.instance.totalLaps;
        }
    }

    IEnumerator AnimateHealthNumber()
    {
        // A 0.8 s Y-axis flip. The counter turns to 180 degrees over 0.4 s, the number is swapped
        // while it faces away, and then it turns on to 360 degrees over another 0.4 s.
        LeanTween.rotateLocal(healthCounter.gameObject, new Vector3(0,180,0), 0.4f).setEase(LeanTweenType.easeInQuad);
        yield return new WaitForSeconds(0.4f);
        healthCounter.text = playerHealth.currentHealth.ToString(); // Change number when hidden.
        LeanTween.rotateLocal(healthCounter.gameObject, new Vector3(0, 360, 0), 0.4f).setEase(LeanTweenType.easeOutQuad);
        yield return new WaitForSeconds(0.4f);
        // 360 and 0 degrees look the same. Snapping back to zero makes the next flip start from 0
        // and turn to 180 again instead of starting at 360.
        healthCounter.transform.localEulerAngles = Vector3.zero;
    }

    public void AnimateCoinCounter()
    {
        // Cancelling the running tween and restoring scale 1 stops rapid pickups from starting a
        // new pulse on an already enlarged counter. An AnimateCoins coroutine that is already
        // waiting still issues its shrink tween afterwards.
        if(LeanTween.isTweening(coinsCounter.gameObject))
        {
            LeanTween.cancel(coinsCounter.gameObject);
            coinsCounter.transform.localScale = Vector3.one;
        }
        // The pulse grows to 1.3x over 0.1 s, then eases back to 1x over another 0.1 s.
        StartCoroutine(AnimateCoins());
    }

    IEnumerator AnimateCoins()
    {
        LeanTween.scale(coinsCounter.gameObject, new Vector3(1.3f, 1.3f, 1.3f), 0.1f).setEase(LeanTweenType.easeInQuad);
        yield return new WaitForSeconds(0.1f);
        LeanTween.scale(coinsCounter.gameObject, Vector3.one, 0.1f).setEase(LeanTweenType.easeOutQuad);
    }

    public void AnimatePlatinumCoinCounter()
    {
        // Same cancel-and-reset guard as the coin counter, applied to the platinum counter with
        // the same 1.3x, 0.2 s pulse.
        if(LeanTween.isTweening(platinumCoinsCounter.gameObject))
        {
            LeanTween.cancel(platinumCoinsCounter.gameObject);
            platinumCoinsCounter.transform.localScale = Vector3.one;
        }
        StartCoroutine(AnimatePlatinumCoins());
    }

    IEnumerator AnimatePlatinumCoins()
    {
        LeanTween.scale(platinumCoinsCounter.gameObject, new Vector3(1.3f, 1.3f, 1.3f), 0.1f).setEase(LeanTweenType.easeInQuad);
        yield return new WaitForSeconds(0.1f);
        LeanTween.scale(platinumCoinsCounter.gameObject, Vector3.one, 0.1f).setEase(LeanTweenType.easeOutQuad);
    }

    public void AnimateCrystalCounter()
    {
        // The crystal pulse is larger and slower than the coin pulse, and it also plays the
        // letter-by-letter text animation. Only the counter's own tween is cancelled; letter
        // animations from an earlier pickup keep running.
        if (LeanTween.isTweening(crystalsCounter.gameObject))
        {
            LeanTween.cancel(crystalsCounter.gameObject);
            crystalsCounter.transform.localScale = Vector3.one;
        }
        StartCoroutine(AnimateCrystals());
        StartCoroutine(AnimateCrystalsCollectedText());
    }

    IEnumerator AnimateCrystals()
    {
        // The counter grows to 2x over 0.5 s, then returns to 1x over 0.25 s, 0.75 s in total.
        LeanTween.scale(crystalsCounter.gameObject, new Vector3(2f, 2f, 2f), 0.5f).setEase(LeanTweenType.easeInQuad);
        yield return new WaitForSeconds(0.5f);
        LeanTween.scale(crystalsCounter.gameObject, Vector3.one, 0.25f).setEase(LeanTweenType.easeOutQuad);
    }

    IEnumerator AnimateCrystalsCollectedText()
    {
        // With n letters the whole routine takes about 0.08n for the fly-in, plus 2 × (0.05n +
        // 0.2) for two pulse passes, plus 0.05n for the exit, which is 0.23n + 0.4 s. For example,
        // 9 letters take about 2.47 s.
        Vector3 letterScale = Vector3.one;
        Vector3 preScale = new Vector3(10f, 10f, 10f);
        Vector3 pulseScale = new Vector3(1.2f, 1.2f, 1.2f);
        for (int i = 0; i < collectedTextLetters.Length; i++)
        {
            // Each letter starts at 10x and shrinks to 1x in 0.075 s, so it appears to drop in.
            // The next letter follows 0.08 s later, just after the previous tween ends.
            collectedTextLetters[i].transform.localScale = preScale;
            collectedTextLetters[i].SetActive(true);
            LeanTween.scale(collectedTextLetters[i], letterScale, 0.075f);
            yield return new WaitForSeconds(0.08f);
        }

        // Two passes run across the letters. Each letter bumps to 1.2x for 0.05 s and then
        // returns, which makes a ripple, and a 0.2 s pause follows each pass.
        for (int i = 0; i < 2; i++)
        {
            for (int j = 0; j < collectedTextLetters.Length; j++)
            {
                LeanTween.scale(collectedTextLetters[j], pulseScale, 0.05f);
                yield return new WaitForSeconds(0.05f);
                LeanTween.scale(collectedTextLetters[j], letterScale, 0.05f);
            }
            yield return new WaitForSeconds(0.2f);
        }

        // Letters collapse to zero one after another and are switched off, leaving the container
        // empty for the next pickup.
        for (int i = 0; i < collectedTextLetters.Length; i++)
        {
            LeanTween.scale(collectedTextLetters[i], Vector3.zero, 0.05f);
            yield return new WaitForSeconds(0.05f);
            collectedTextLetters[i].SetActive(false);
        }
    }

    public void ShowActivationPrompt(string message)
    {
        // The prompt object itself must carry a TextMeshProUGUI, because the message is written
        // straight onto it.
        activationPrompt.GetComponent<TextMeshProUGUI>().text = message;
        activationPrompt.SetActive(true);
    }
    public void HideActivationPrompt()
    {
        activationPrompt.SetActive(false);
    }
    public void ShowDialogWindow()
    {
        // The text is cleared before the panel grows from zero over 0.5 s, so no old message
        // flashes. The new text is typed in afterwards through UpdateDialogMessage.
        dialogText.text = string.Empty;
        dialogPanel.transform.localScale = Vector3.zero;
        dialogPanel.SetActive(true);
        LeanTween.scale(dialogPanel, Vector3.one, 0.5f).setEase(LeanTweenType.easeInOutQuad);
    }
    public void HideDialogWindow()
    {
        // HideDialog shrinks the panel over 0.5 s, then clears the text and deactivates the panel.
        StartCoroutine(HideDialog());
    }
    IEnumerator HideDialog()
    {
        LeanTween.scale(dialogPanel, Vector3.zero, 0.5f).setEase(LeanTweenType.easeInOutQuad);
        yield return new WaitForSeconds(0.5f);
        dialogText.text = string.Empty;
        dialogPanel.SetActive(false);
    }

    public void UpdateDialogMessage(string dialog, float letterWaitTime)
    {
        // The enumerator is kept in typingRoutine before it starts, so that ShowFullDialogMessage
        // can stop this very instance. Call UpdateDialogMessage before ShowFullDialogMessage,
        // because typingRoutine starts as null.
        typingRoutine = TypeDialogText(dialog, letterWaitTime);
        StartCoroutine(typingRoutine);
    }

    IEnumerator TypeDialogText(string message, float letterDelay)
    {
        // Each character waits one frame and then letterDelay seconds. At 60 fps with letterDelay
        // 0.05, for example, a 20-character line takes roughly 20 × (0.017 + 0.05) ≈ 1.3 s.
        finishedTypingDialog = false;
        dialogText.text = string.Empty;
        foreach (char letter in message.ToCharArray())
        {
            dialogText.text += letter;
            yield return null;
            yield return new WaitForSeconds(letterDelay);
        }
        finishedTypingDialog = true;
    }

    public void ShowFullDialogMessage(string message)
    {
        // Skips the rest of the typing effect. The caller passes the full text to show, which
        // replaces whatever was typed so far, and the finished flag is raised at once.
        StopCoroutine(typingRoutine);
        dialogText.text = message;
        finishedTypingDialog = true;
    }

    public void ShowDialogChoices(string yesText, string noText)
    {
        // Both buttons start at zero scale and get their labels from their child TextMeshProUGUI
        // before they pop in. They overshoot to 1.1x over 0.2 s, then settle to 1x over 0.1 s.
        dialogYes.transform.localScale = Vector3.zero;
        dialogNo.transform.localScale = Vector3.zero;
        dialogYes.SetActive(true);
        dialogNo.SetActive(true);
        dialogYes.GetComponentInChildren<TextMeshProUGUI>().text = yesText;
        dialogNo.GetComponentInChildren<TextMeshProUGUI>().text = noText;
        StartCoroutine(AnimateShowDialogChoices());
    }
    IEnumerator AnimateShowDialogChoices()
    {
        LeanTween.scale(dialogYes, new Vector3(1.1f,1.1f,1.1f), 0.2f).setEase(LeanTweenType.easeInQuad);
        LeanTween.scale(dialogNo, new Vector3(1.1f, 1.1f, 1.1f), 0.2f).setEase(LeanTweenType.easeInQuad);
        yield return new WaitForSeconds(0.2f);
        LeanTween.scale(dialogYes, Vector3.one, 0.1f).setEase(LeanTweenType.easeOutQuad);
        LeanTween.scale(dialogNo, Vector3.one, 0.1f).setEase(LeanTweenType.easeOutQuad);
        yield return new WaitForSeconds(0.1f);
    }

    public void HideDialogChoices()
    {
        StartCoroutine(AnimateHideDialogChoices());
    }
    IEnumerator AnimateHideDialogChoices()
    {
        // Both choices shrink together over 0.2 s and are deactivated only afterwards, so the
        // shrink stays visible.
        LeanTween.scale(dialogYes, Vector3.zero, 0.2f).setEase(LeanTweenType.easeInOutQuad);
        LeanTween.scale(dialogNo, Vector3.zero, 0.2f).setEase(LeanTweenType.easeInOutQuad);
        yield return new WaitForSeconds(0.2f);
        dialogYes.SetActive(false);
        dialogNo.SetActive(false);
    }

    public void CallFade(float time, float wait, Color color)
    {
        // fadeTime is split between fading in and fading out, and waitTime is the hold in between.
        // CallFade(1, 0.5, black), for example, reaches opaque black at 0.5 s, holds until 1.0 s,
        // clears at 1.5 s and then disables the mask.
        StartCoroutine(Fade(time, wait, color));
    }
    IEnumerator Fade(float fadeTime, float waitTime, Color fadeColor)
    {
        // Alpha is reset to 0 at the start, so each fade begins from fully clear even if an
        // earlier fade left the mask partly opaque.
        fadeMask.alpha = 0;
        fadeImage.color = fadeColor;
        fadeMask.gameObject.SetActive(true);
        LeanTween.alphaCanvas(fadeMask, 1f, fadeTime / 2);
        yield return new WaitForSeconds((fadeTime / 2) + waitTime);
        LeanTween.alphaCanvas(fadeMask, 0f, fadeTime / 2);
        yield return new WaitForSeconds(fadeTime / 2);
        fadeMask.gameObject.SetActive(false);
    }
    public void CallRaceStart()
    {
        StartCoroutine(RaceStart());
    }
    IEnumerator RaceStart()
    {
        // Timeline: the time and lap labels show at 0 s. "3", "2", "1" and "GO" appear at 1, 2, 3
        // and 4 s, each dropping from 10x to 1x over 0.3 s. StartRace is called at 4.3 s, and the
        // countdown shrinks away at 4.8 s and is hidden at 4.9 s.
        raceTimeDisplay.gameObject.SetActive(true);
        raceLapCounter.gameObject.SetActive(true);
        // The lap text is written here so it is correct right away, before Update next refreshes
        // it now that the display is active.
        raceLapCounter.text = "Lap: " + GameManager.instance.currentLap + " / " + GameManager.instance.totalLaps;

        yield return new WaitForSeconds(1f);

        Vector3 scale = new Vector3(10f, 10f, 10f);
        raceCountdown.transform.localScale = scale;
        raceCountdown.text = "3";
        raceCountdown.gameObject.SetActive(true);
        LeanTween.scale(raceCountdown.gameObject, Vector3.one, 0.3f).setEase(LeanTweenType.easeInOutQuad);
        // Each beep plays only if its clip is assigned, so the countdown also works silently.
        if (countdown)
        {
            SoundManager.PlaySFX(countdown, true, 0f, SoundManager.GetVolumeSFX() * 1, 1, transform.position);
        }

        yield return new WaitForSeconds(1f);

        raceCountdown.text = "2";
        raceCountdown.transform.localScale = scale;
        LeanTween.scale(raceCountdown.gameObject, Vector3.one, 0.3f).setEase(LeanTweenType.easeInOutQuad);
        if (countdown)
        {
            SoundManager.PlaySFX(countdown, true, 0f, SoundManager.GetVolumeSFX() * 1, 1, transform.position);
        }

        yield return new WaitForSeconds(1f);

        raceCountdown.text = "1";
        raceCountdown.transform.localScale = scale;
        LeanTween.scale(raceCountdown.gameObject, Vector3.one, 0.3f).setEase(LeanTweenType.easeInOutQuad);
        if (countdown)
        {
            SoundManager.PlaySFX(countdown, true, 0f, SoundManager.GetVolumeSFX() * 1, 1, transform.position);
        }

        yield return new WaitForSeconds(1f);

        raceCountdown.text = "GO";
        raceCountdown.transform.localScale = scale;
        LeanTween.scale(raceCountdown.gameObject, Vector3.one, 0.3f).setEase(LeanTweenType.easeInOutQuad);
        if (countdownGo)
        {
            SoundManager.PlaySFX(countdownGo, true, 0f, SoundManager.GetVolumeSFX() * 1, 1, transform.position);
        }

        yield return new WaitForSeconds(0.3f);

        // The race begins 0.3 s after "GO" appears, which is the moment its scale-in finishes,
        // rather than on the first frame of the word.
        GameManager.instance.StartRace();

        yield return new WaitForSeconds(0.5f);

        LeanTween.scale(raceCountdown.gameObject, Vector3.zero, 0.1f).setEase(LeanTweenType.easeInOutQuad);
        yield return new WaitForSeconds(0.1f);
        raceCountdown.gameObject.SetActive(false);
    }
    public void CallRaceFinish(bool earnedCrystal)
    {
        StartCoroutine(RaceFinish(earnedCrystal));
    }
    IEnumerator RaceFinish(bool showSuccess)
    {
        // The race HUD is hidden at once, which also stops Update rewriting the race labels. The
        // finished banner pops in over 0.2 s.
        raceFinished.transform.localScale = Vector3.zero;
        raceFinished.SetActive(true);
        raceTimeDisplay.gameObject.SetActive(false);
        raceLapCounter.gameObject.SetActive(false);
        LeanTween.scale(raceFinished, Vector3.one, 0.2f).setEase(LeanTweenType.easeInOutQuad);
        // Without a crystal, a second banner follows 0.5 s later with the failed jingle. That
        // delays every later step by 0.5 s, so both banners leave at 3.5 s instead of 3 s.
        if (!showSuccess)
        {
            yield return new WaitForSeconds(0.5f);
            raceFinishedSlow.transform.localScale = Vector3.zero;
            raceFinishedSlow.SetActive(true);
            LeanTween.scale(raceFinishedSlow, Vector3.one, 0.2f).setEase(LeanTweenType.easeInOutQuad);
            GameManager.instance.PlayJingle(GameManager.instance.failedJingle);
        }

        yield return new WaitForSeconds(3);
        LeanTween.scale(raceFinished, Vector3.zero, 0.2f).setEase(LeanTweenType.easeInOutQuad);
        if (!showSuccess)
        {
            LeanTween.scale(raceFinishedSlow, Vector3.zero, 0.2f).setEase(LeanTweenType.easeInOutQuad);
        }
        yield return new WaitForSeconds(0.2f);
        raceFinished.SetActive(false);
        // The slow banner is deactivated in both outcomes. On success it is already inactive from
        // Awake or an earlier finish.
        raceFinishedSlow.SetActive(false);
    }

    public void ShowTitleCanvas()
    {
        // The fade mask is made opaque black before the title canvas replaces the HUD, so the
        // switch is hidden. InitialFade then reveals the title over 1 s.
        fadeImage.color = Color.black;
        fadeMask.gameObject.SetActive(true);
        fadeMask.alpha = 1f;
        titleCanvas.SetActive(true);
        mainCanvas.SetActive(false);

        StartCoroutine(InitialFade());
    }
    public void ToggleToMainCanvas()
    {
        titleCanvas.SetActive(false);
        mainCanvas.SetActive(true);
    }
    public IEnumerator InitialFade()
    {
        // A one-second alpha tween back to clear. The mask is disabled after the same second so it
        // stops covering the title.
        LeanTween.alphaCanvas(fadeMask, 0f, 1f);
        yield return new WaitForSeconds(1);
        fadeMask.gameObject.SetActive(false);
    }
    public void CallLogoSequence()
    {
        // The alpha is zeroed before the sequence starts, so LogoSequence's fade-in begins from
        // invisible even though the logos activate immediately.
        titleCanvas.GetComponent<CanvasGroup>().alpha = 0;
        StartCoroutine(LogoSequence());
    }
    IEnumerator LogoSequence()
    {
        // Timeline: the logos and build number activate at 0 s while still invisible. The canvas
        // fades in from 1 s to 2 s, the menu pops in at 6 s, and at 6.2 s the canvas becomes
        // interactable with Start focused.
        titleLogo.SetActive(true);
        studioLogo.SetActive(true);
        buildNumber.SetActive(true);
        yield return new WaitForSeconds(1);
        LeanTween.alphaCanvas(titleCanvas.GetComponent<CanvasGroup>(), 1, 1).setEase(LeanTweenType.easeInOutQuad);
        yield return new WaitForSeconds(5);
        titleMenuPanel.transform.localScale = Vector3.zero;
        titleMenuPanel.SetActive(true);
        LeanTween.scale(titleMenuPanel, Vector3.one, 0.2f).setEase(LeanTweenType.easeInOutQuad);
        yield return new WaitForSeconds(0.2f);
        // Interaction is enabled only after the menu has finished scaling in, and Start is
        // selected so a gamepad or keyboard press has a target.
        titleCanvas.GetComponent<CanvasGroup>().interactable = true;
        mainEventSystem.SetSelectedGameObject(titleStartButton);
    }
    public void TransitionToGame()
    {
        StartCoroutine(ShowGameSequence());
    }
    public IEnumerator ShowGameSequence()
    {
        // Interaction is turned off first so the title buttons cannot be used during the 7 s wait.
        // All title elements hide at once.
        titleCanvas.GetComponent<CanvasGroup>().interactable = false;
        titleMenuPanel.SetActive(false);
        titleLogo.SetActive(false);
        studioLogo.SetActive(false);
        buildNumber.SetActive(false);

        yield return new WaitForSeconds(7f);
        titleStoryText.text = string.Empty;
        titleStoryText.gameObject.SetActive(true);
        // TypeTitleText appends to the text rather than clearing it, so the text is emptied on the
        // line above first. Passing true gives the story ending: a "begin" prompt and the
        // canPassStory and canPause flags.
        StartCoroutine(TypeTitleText(GameManager.instance.storyText, true));
    }
    public void GameComplete()
    {
        // The ending reuses the title canvas's story text. Every other title element, including
        // the prompt and asterisk from a previous run, is hidden before the completion text is
        // typed.
        titleCanvas.SetActive(true);
        titleLogo.SetActive(false);
        buildNumber.SetActive(false);
        studioLogo.SetActive(false);
        pressEnterStoryPrompt.SetActive(false);
        endingAsterisk.SetActive(false);

        titleStoryText.text = string.Empty;
        titleStoryText.gameObject.SetActive(true);
        StartCoroutine(TypeTitleText(GameManager.instance.gameCompleteText, false));
    }
    IEnumerator TypeTitleText(string message, bool isTitle)
    {
        // Each character waits one frame plus 0.005 s, so the typing speed is set mostly by the
        // frame rate, not by the delay value.
        finishedTypingDialog = false;
        foreach (char letter in message.ToCharArray())
        {
            titleStoryText.text += letter;
            yield return null;
            yield return new WaitForSeconds(0.005f);
        }
        // Title story: 1 s after typing ends the "begin" prompt shows and canPassStory is set, and
        // canPause follows 0.5 s later. Ending: the asterisk shows at 5 s, and the restart prompt
        // with canRestartGame at 10 s.
        if (isTitle)
        {
            yield return new WaitForSeconds(1f);
            pressEnterStoryPrompt.GetComponent<TextMeshProUGUI>().text = "Press Jump to begin";
            pressEnterStoryPrompt.SetActive(true);
            GameManager.instance.canPassStory = true;
            yield return new WaitForSeconds(0.5f);
            GameManager.instance.canPause = true;
        } else
        {
            yield return new WaitForSeconds(5f);
            endingAsterisk.SetActive(true);
            yield return new WaitForSeconds(5f);
            pressEnterStoryPrompt.GetComponent<TextMeshProUGUI>().text = "Press Jump to restart";
            pressEnterStoryPrompt.SetActive(true);
            GameManager.instance.canRestartGame = true;
        }

    }
    // BUTTON FUNCTIONS.
    public void Button_TitleStartGame()
    {
        // The Button_ methods take no arguments and only forward to GameManager or to the toggle
        // methods below.
        GameManager.instance.StartStorySequence();
    }
    public void Button_OpenTitleOptions()
    {
        ToggleOptionsMainTitle(true);
    }
    public void Button_TitleQuitGame()
    {
        Application.Quit();
    }
    public void Button_ResumeGame()
    {
        GameManager.instance.TogglePauseOff();
    }
    public void Button_OpenOptions()
    {
        ToggleOptionsRoot(true);
    }
    public void Button_CloseOptions()
    {
        // The same Close button serves the options opened from the title and from the pause menu.
        // showingTitle decides which canvas and panel are restored.
        if (GameManager.instance.showingTitle)
        {
            ToggleOptionsMainTitle(false);
        } else
        {
            ToggleOptionsRoot(false);
        }
    }
    public void Button_OpenSound()
    {
        ToggleSoundOptions(true);
    }
    public void Button_CloseSound()
    {
        ToggleSoundOptions(false);
    }
    public void Button_OpenGraphics()
    {
        ToggleGraphicsOptions(true);
    }
    public void Button_CloseGraphics()
    {
        ToggleGraphicsOptions(false);
    }
    public void Button_OpenMapKeySub()
    {
        ToggleMapKeySubMenuOptions(true);
    }
    public void Button_CloseMapKeySub()
    {
        ToggleMapKeySubMenuOptions(false);
    }
    public void Button_OpenMapKeyboard()
    {
        ToggleMapKeyboardMenuOptions(true);
    }
    public void Button_CloseMapKeyboard()
    {
        ToggleMapKeyboardMenuOptions(false);
    }
    public void Button_OpenMapGamepad()
    {
        ToggleMapGamepadMenuOptions(true);
    }
    public void Button_CloseMapGamepad()
    {
        ToggleMapGamepadMenuOptions(false);
    }
    public void TogglePause(bool showPause)
    {
        // The main canvas accepts input only while paused. Resume is focused so a gamepad or
        // keyboard can navigate. Unpausing clears the selection before turning interaction off.
        if (showPause)
        {
            mainCanvas.GetComponent<CanvasGroup>().interactable = true;
            pausePanel.SetActive(true);
            mainEventSystem.SetSelectedGameObject(resumeButton);
        } else
        {
            pausePanel.SetActive(false);
            mainEventSystem.SetSelectedGameObject(null);
            mainCanvas.GetComponent<CanvasGroup>().interactable = false;
        }
    }

    public void ToggleOptionsMainTitle(bool showOptions)
    {
        // Options live on their own canvas. The title canvas is hidden by alpha 0 and made
        // non-interactable rather than deactivated. AnimateTransition shrinks the title menu away
        // as the options panel grows in.
        if (showOptions)
        {
            optionsCanvas.SetActive(true);
            StartCoroutine(AnimateTransition(optionsPanel, titleMenuPanel, 0.1f));
            optionsTitle.text = "Options";
            GameManager.instance.optionsMenuOpen = true;
            titleCanvas.GetComponent<CanvasGroup>().interactable = false;
            titleCanvas.GetComponent<CanvasGroup>().alpha = 0;
            optionsCanvas.GetComponent<CanvasGroup>().interactable = true;

            mainEventSystem.SetSelectedGameObject(closeOptionsButton);
        }
        else
        {
            // The options canvas is deactivated at once, so its panel disappears immediately while
            // the title menu scales back in. Focus returns to the title's Options button.
            StartCoroutine(AnimateTransition(titleMenuPanel, optionsPanel, 0.1f));
            optionsCanvas.GetComponent<CanvasGroup>().interactable = false;
            optionsCanvas.SetActive(false);
            titleCanvas.GetComponent<CanvasGroup>().interactable = true;
            titleCanvas.GetComponent<CanvasGroup>().alpha = 1;
            mainEventSystem.SetSelectedGameObject(titleOptionsButton);
            GameManager.instance.optionsMenuOpen = false;
        }
    }
    // DIRTY FIX FOR TITLE SCREEN TO USE ANOTHER CANVAS!
    public void ToggleOptionsRoot(bool showOptions)
    {
        // Same flow as ToggleOptionsMainTitle, but against the pause panel and main canvas. On
        // close, focus goes to the pause menu's Options button.
        if (showOptions)
        {
            optionsCanvas.SetActive(true);
            StartCoroutine(AnimateTransition(optionsPanel, pausePanel, 0.1f));
            optionsTitle.text = "Options";
            GameManager.instance.optionsMenuOpen = true;
            mainCanvas.GetComponent<CanvasGroup>().interactable = false;
            mainCanvas.GetComponent<CanvasGroup>().alpha = 0;
            optionsCanvas.GetComponent<CanvasGroup>().interactable = true;

            mainEventSystem.SetSelectedGameObject(closeOptionsButton);
        }
        else
        {
            StartCoroutine(AnimateTransition(pausePanel, optionsPanel, 0.1f));
            optionsCanvas.GetComponent<CanvasGroup>().interactable = false;
            optionsCanvas.SetActive(false);
            mainCanvas.GetComponent<CanvasGroup>().interactable = true;
            mainCanvas.GetComponent<CanvasGroup>().alpha = 1;
            mainEventSystem.SetSelectedGameObject(optionsButton);
            GameManager.instance.optionsMenuOpen = false;
        }
    }
    public void ToggleSoundOptions(bool showSound)
    {
        // Each submenu toggle follows one pattern. Opening swaps panels, renames the header and
        // focuses the submenu's back button. Closing reverses the swap and focuses the button that
        // opened the submenu.
        if (showSound)
        {
            StartCoroutine(AnimateTransition(soundPanel, optionsPanel, 0.1f));
            optionsTitle.text = "Sound";
            mainEventSystem.SetSelectedGameObject(backFromSound);
        }
        else
        {
            StartCoroutine(AnimateTransition(optionsPanel, soundPanel, 0.1f));
            optionsTitle.text = "Options";
            mainEventSystem.SetSelectedGameObject(soundButton);
        }
    }

    public void ToggleGraphicsOptions(bool showGraphics)
    {
        // The graphics submenu follows the same open/close pattern, with one extra step on close.
        if (showGraphics)
        {
            StartCoroutine(AnimateTransition(graphicsPanel, optionsPanel, 0.1f));
            optionsTitle.text = "Graphics";
            mainEventSystem.SetSelectedGameObject(backFromGraphics);
        }
        else
        {
            // Reset scrollbar resolution settings.
            if (GameManager.instance.settingHaveChangedFromOriginal)
            {
                // Leaving the graphics panel while the changed flag is set hands the revert to
                // GameManager. Pending choices from ToggleFullscreen or ChangeResolution are then
                // rolled back unless something cleared the flag first.
                GameManager.instance.RevertGraphicsQualitySettings();
            }
            StartCoroutine(AnimateTransition(optionsPanel, graphicsPanel, 0.1f));
            optionsTitle.text = "Options";
            mainEventSystem.SetSelectedGameObject(graphicsButton);
        }
    }

    /// <summary>
    /// The input submenu sits between the options panel and the keyboard and gamepad mapping
    /// panels, and its header reads "Input".
    /// </summary>
    public void ToggleMapKeySubMenuOptions(bool showKeySubMenu)
    {
        if(showKeySubMenu)
        {
            StartCoroutine(AnimateTransition(mapKeySubPanel, optionsPanel, 0.1f));
            optionsTitle.text = "Input";
            mainEventSystem.SetSelectedGameObject(backFromMapKey);
        } else
        {
            StartCoroutine(AnimateTransition(optionsPanel, mapKeySubPanel, 0.1f));
            optionsTitle.text = "Options";
            mainEventSystem.SetSelectedGameObject(mapKeySubButton);
        }
    }

    /// <summary>
    /// The keyboard and gamepad mapping panels both open from and close back to the input submenu,
    /// not the options panel.
    /// </summary>
    public void ToggleMapKeyboardMenuOptions(bool showKeyboardMaps)
    {
        if (showKeyboardMaps)
        {
            StartCoroutine(AnimateTransition(mapKeyKeyboardPanel, mapKeySubPanel, 0.1f));
            optionsTitle.text = "Keyboard";
            mainEventSystem.SetSelectedGameObject(backFromKeyboard);
        }
        else
        {
            StartCoroutine(AnimateTransition(mapKeySubPanel, mapKeyKeyboardPanel, 0.1f));
            optionsTitle.text = "Input";
            mainEventSystem.SetSelectedGameObject(keyboardMapButton);
        }
    }

    public void ToggleMapGamepadMenuOptions(bool showGamepadMaps)
    {
        if (showGamepadMaps)
        {
            StartCoroutine(AnimateTransition(mapKeyGamepadPanel, mapKeySubPanel, 0.1f));
            optionsTitle.text = "Gamepad";
            mainEventSystem.SetSelectedGameObject(backFromGamepad);
        }
        else
        {
            StartCoroutine(AnimateTransition(mapKeySubPanel, mapKeyGamepadPanel, 0.1f));
            optionsTitle.text = "Input";
            mainEventSystem.SetSelectedGameObject(gamepadMapButton);
        }
    }

    IEnumerator AnimateTransition(GameObject opening, GameObject closing, float waitTime)
    {
        // Navigation input is switched off for the whole tween, so a press during a 0.1 s swap
        // cannot act on a half-scaled panel. This requires a KeyboardInputModule on the
        // EventSystem's object.
        mainEventSystem.GetComponent<KeyboardInputModule>().allowInput = false;
        opening.transform.localScale = Vector3.zero;
        opening.SetActive(true);
        LeanTween.scale(opening, Vector3.one, waitTime).setEase(LeanTweenType.easeInOutQuad);
        // The closing panel is forced to full scale before it shrinks. It is deactivated only once
        // the wait ends, and input is re-enabled after that.
        closing.transform.localScale = Vector3.one;
        LeanTween.scale(closing, Vector3.zero, waitTime).setEase(LeanTweenType.easeInOutQuad);
        yield return new WaitForSeconds(waitTime);
        closing.SetActive(false);
        mainEventSystem.GetComponent<KeyboardInputModule>().allowInput = true;
    }

    // Input Mappings.
    public void Button_MapForward()
    {
        // Make sure the forward panel is open first.
        if(inputForwardPanel.activeInHierarchy)
        {
            // The keyboard and gamepad mapping panels share these handlers. When the keyboard
            // panel is not in the active hierarchy, the gamepad panel is assumed: forward maps to
            // X, left to Y, camera up to camera Y and camera left to camera X.
            inputForwardPanel.GetComponent<RemapKey>().ScanForNewKey();
        } else
        {
            inputXGamepadPanel.GetComponent<RemapKey>().ScanForNewKey();
        }
    }
    public void Button_MapBackwards()
    {
        // Backward, right, camera down and camera right have no gamepad counterpart and always act
        // on the keyboard panel.
        inputBackwardPanel.GetComponent<RemapKey>().ScanForNewKey();
    }
    public void Button_MapLeft()
    {
        if (inputLeftPanel.activeInHierarchy)
        {
            inputLeftPanel.GetComponent<RemapKey>().ScanForNewKey();
        }
        else
        {
            inputYGamepadPanel.GetComponent<RemapKey>().ScanForNewKey();
        }
    }
    public void Button_MapRight()
    {
        inputRightPanel.GetComponent<RemapKey>().ScanForNewKey();
    }
    public void Button_MapJump()
    {
        if (inputJumpPanel.activeInHierarchy)
        {
            inputJumpPanel.GetComponent<RemapKey>().ScanForNewKey();
        }
        else
        {
            inputJumpPadPanel.GetComponent<RemapKey>().ScanForNewKey();
        }
    }
    public void Button_MapAttack()
    {
        if (inputAttackPanel.activeInHierarchy)
        {
            inputAttackPanel.GetComponent<RemapKey>().ScanForNewKey();
        }
        else
        {
            inputAttackPadPanel.GetComponent<RemapKey>().ScanForNewKey();
        }
    }
    public void Button_MapGlide()
    {
        if (inputGlidePanel.activeInHierarchy)
        {
            inputGlidePanel.GetComponent<RemapKey>().ScanForNewKey();
        }
        else
        {
            inputGlidePadPanel.GetComponent<RemapKey>().ScanForNewKey();
        }
    }
    public void Button_MapDash()
    {
        // Dash acts on the pound panels, on the keyboard or gamepad side just like the other
        // paired handlers.
        if (inputPoundPanel.activeInHierarchy)
        {
            inputPoundPanel.GetComponent<RemapKey>().ScanForNewKey();
        }
        else
        {
            inputPoundPadPanel.GetComponent<RemapKey>().ScanForNewKey();
        }
    }
    public void Button_MapCamUp()
    {
        if (inputCamUpPanel.activeInHierarchy)
        {
            inputCamUpPanel.GetComponent<RemapKey>().ScanForNewKey();
        } else
        {
            inputCamYGamepadPanel.GetComponent<RemapKey>().ScanForNewKey();
        }
    }
    public void Button_MapCamDown()
    {
        inputCamDownPanel.GetComponent<RemapKey>().ScanForNewKey();
    }
    public void Button_MapCamLeft()
    {
        if(inputCamLeftPanel.activeInHierarchy)
        {
            inputCamLeftPanel.GetComponent<RemapKey>().ScanForNewKey();
        } else
        {
            inputCamXGamepadPanel.GetComponent<RemapKey>().ScanForNewKey();
        }
    }
    public void Button_MapCamRight()
    {
        inputCamRightPanel.GetComponent<RemapKey>().ScanForNewKey();
    }

    public void ToggleFullscreen()
    {
        // Only the pending value is stored, and it is marked as changed. Nothing is applied until
        // ApplyCurrentGraphicsSettings, and leaving the graphics panel can revert it.
        GameManager.instance.tempRunInFullscreen = fullscreenToggle.isOn;
        GameManager.instance.settingHaveChangedFromOriginal = true;
    }

    public void ChangeResolution()
    {
        // As with ToggleFullscreen, only the pending choice is stored: the scrollbar's left end picks
        // the first resolution and its right end the last.
        GameManager.instance.tempResolutionScrollbar = resolutionScrollbar.value;
        // For example, with 5 resolutions a scrollbar value of 0.6 gives RoundToInt(2.4) = 2, the
        // third entry. RoundToInt rounds halves to even, so 0.625 gives 2.5, which also becomes 2.
        GameManager.instance.tempResolutionSelected = Mathf.RoundToInt(resolutionScrollbar.value * (GameManager.instance.resolutionX.Length - 1));
        GameManager.instance.settingHaveChangedFromOriginal = true;
    }

    public void ApplyGraphicsSettings()
    {
        // The settings are applied first, then the normal close path runs. That path reverts only
        // if settingHaveChangedFromOriginal is still set after applying.
        GameManager.instance.ApplyCurrentGraphicsSettings();
        Button_CloseGraphics();
    }

    public void ShowMapPanel()
    {
        // The options buttons are blocked while the key-capture prompt is up. HideMapPanel undoes
        // both steps in reverse order.
        optionsCanvas.GetComponent<CanvasGroup>().interactable = false;
        mapKeyPromptPanel.SetActive(true);
    }
    public void HideMapPanel()
    {
        mapKeyPromptPanel.SetActive(false);
        optionsCanvas.GetComponent<CanvasGroup>().interactable = true;
    }
}
