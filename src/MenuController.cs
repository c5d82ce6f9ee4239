/*
 * Drives the menu and in-round overlay UI: the home screen, the settings and info panels, the
 * revive countdown, each challenge level's HUD element and the ball-unlock screen. Game, ad and
 * save work goes to AppController, GameController, ChallengesController and ShopController. _Start
 * sets up the home page and _Update is the per-frame step; it only moves the finger hint, ticks
 * the revive timer and updates the loading icon. currentPage is the shared mode flag: Home moves
 * the finger, After lets the revive timer run, and Null blocks the shop and challenges buttons. A
 * round typically runs OnStartButton, StartGame, ShowRevive, then OnReviveExpiration (by tap,
 * timeout or ImmediateEndRound), and later BackToStart or BackToLevel restores the home page.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class MenuController : MonoBehaviour
{
    // settings
    [SerializeField]
    private Animation settingsAnimation;
    /// <summary>
    /// Toggled by OnSettingsButton to pick whether the next tap plays the open or the close clip;
    /// nothing else resets it.
    /// </summary>
    private bool settingsOpen = false;

    // loading
    [SerializeField]
    private LoadingIcon loadingIcon;
    [SerializeField]
    private GameObject blackFrost;
    /// <summary>
    /// True between ShowLoadingIcon and HideLoadingIcon; while it is set, _Update drives the
    /// loading icon every frame.
    /// </summary>
    private bool loading = false;

    // testing

    [SerializeField]
    private InputField colorOrderInputField;

    [SerializeField]
    private InputField tubeColorField;

    [Header("Controllers")]
    [SerializeField]
    private AppController appController;
    [SerializeField]
    private GameController gameController;
    [SerializeField]
    private ChallengesController challengesController;
    [SerializeField]
    private ShopController shopController;

    [Header("Info panel")]
    [SerializeField]
    private Animation infoFrostAnim;
    [SerializeField]
    private Animation infoAnim;
    [SerializeField]
    private ScrollRect infoScroll;

    // sound

    [SerializeField]
    private AudioSource clipPlayer;
    [SerializeField]
    private AudioClip buttonSound;
    [SerializeField]
    private AudioClip unlockSound;


    [Header("Home settings")]

    [SerializeField]
    private GameObject removeAdsButtonObject;
    [SerializeField]
    private GameObject leaderboardButtonObject;
    [SerializeField]
    private RectTransform leaderButtonHolder;

    [SerializeField]
    private RectTransform settingsHolder;
    [SerializeField]
    private Image settingsPanel;
    [SerializeField]
    private Animation settingsPanelAnim;
    [SerializeField]
    private Image soundButtonImage;
    /// <summary>
    /// Index 0 is shown when sound is off and index 1 when it is on, as _Start and OnSoundButton
    /// pick it from the bool.
    /// </summary>
    [SerializeField]
    private Sprite[] soundButtonSprites;
    [SerializeField]
    private Image vibrateButtonImage;
    /// <summary>
    /// Same layout as the sound sprites: index 0 for vibration off, index 1 for on.
    /// </summary>
    [SerializeField]
    private Sprite[] vibrateButtonSprites;
    [SerializeField]
    private Text controlsInvertedText;

    // bot stuff

    [SerializeField]
    private Text starText;

    [SerializeField]
    private Text titleText;
    [SerializeField]
    private Text scoreText;
    [SerializeField]
    private Text bestText;
    [SerializeField]
    private Text levelFailText;
    
    [SerializeField]
    private Text pointsScoredText;
    [SerializeField]
    private Text pointsGoalText;
    [SerializeField]
    private Text colorZoneText;
    /// <summary>
    /// Indexed by the resolved color in SetColorTextZone, so it needs an entry for every value that
    /// can reach it; entry 6 also tints the invert-controls button when inversion is on.
    /// </summary>
    [SerializeField]
    private Color[] colorZoneColors;

    [SerializeField]
    private Slider progressSlider;
    /// <summary>
    /// Two points: element 0 is where the handle sits at 0 progress and element 1 at full progress;
    /// SetSliderPos interpolates only along x between them.
    /// </summary>
    [SerializeField]
    private RectTransform[] sliderEndpoints;
    [SerializeField]
    private Image handleImage;
    [SerializeField]
    private Image progressMask;
    /// <summary>
    /// The count of platforms or points that fills the progress bar; SetTotalDistance sets it per
    /// level, and StartGame in normal mode, BackToStart and BackToLevel zero it.
    /// </summary>
    public int totalDistance;
    /// <summary>
    /// Last value drawn on the progress bar, kept so each slide starts from where the previous one
    /// stopped.
    /// </summary>
    private float progressValue;

    public delegate void ButtonCallback(int index);
    public delegate void PicCallback(PicInfo info, int catIndex, int rowIndex, int picIndex);

    public bool startButtonClickable = true;

    [SerializeField]
    private Button unlockUseButton;

    private int recordPopupsActiveCount = 0;
    [SerializeField]
    private Text recordText;

    [SerializeField]
    private Image reviveImage;
    [SerializeField]
    private Image reviveFill;
    [SerializeField]
    private Animation reviveAnim;
    [SerializeField]
    private Text reviveText;
    [SerializeField]
    private Animation reviveFadeAnim;
    [SerializeField]
    private Animation continueTextAnim;
    [SerializeField]
    private float reviveDuration;
    /// <summary>
    /// Positive only while a revive offer counts down; StopRevive sets it to -1 so _Update stops
    /// ticking it.
    /// </summary>
    private float reviveTimeLeft = 0f;
    /// <summary>
    /// Latch that makes the timeout fire OnReviveExpiration once; it also tells the numeric
    /// countdown in _ShowRevive to quit early.
    /// </summary>
    private bool reviveAlmostDone = false;

    [SerializeField]
    private GameObject startButtonObject;
    [SerializeField]
    private GameObject restartButtonObject;
    [SerializeField]
    private GameObject fingerInstruction;
    [SerializeField]
    private RectTransform fingerTransform;
    private Vector2 fingerCenterPos;
    private float fingerMaxDistFromCenter;

    [SerializeField]
    private Animation frostAnim;

    /// <summary>
    /// Mode flag read by _Update, OnShopButton and OnChallengesButton; Home, After and Null are the
    /// values this class sets.
    /// </summary>
    private Page currentPage;
    private Rect ballViewerRect = new Rect(0f, 0f, 504f, 512);
    

    /// <summary>
    /// Sets up the home page: shifts three elements for the iPhone X layout, fills the best score
    /// and the sound and vibration sprites from saved settings, hides remove-ads for premium users,
    /// and ends on Home so _Update starts moving the finger.
    /// </summary>
    public void _Start()
    {
        // The y values below replace the anchored positions outright rather than offsetting them.
        if (appController.isIphoneX)
        {
            Vector2 p = Vector2.zero;
            // move finger instruction
            RectTransform h = fingerInstruction.GetComponent<RectTransform>();
            p = h.anchoredPosition;
            p.y = 400;
            h.anchoredPosition = p;
            // move score and best
            RectTransform s = scoreText.gameObject.GetComponent<RectTransform>();
            p = s.anchoredPosition;
            p.y = 915;
            s.anchoredPosition = p;
            // move settings
            p = settingsHolder.anchoredPosition;
            p.y = -215 ;
            settingsHolder.anchoredPosition = p;
        }

        UpdateBestScore(appController.bestScore);
        UpdateAlerts();
        
        UpdateMenuButtonsProgress();
        UpdateMenuButtonsColor();

        int i = appController.soundEnabled ? 1 : 0;
        soundButtonImage.sprite = soundButtonSprites[i];
        i = appController.vibrationEnabled ? 1 : 0;
        vibrateButtonImage.sprite = vibrateButtonSprites[i];

        // RemoveRemoveAdsButton also resets the leaderboard holder's bottom offset into the freed
        // space.
        if (appController.isPremium)
        {
            RemoveRemoveAdsButton();
        }

        // animate title
        titleText.gameObject.GetComponent<Animation>().Play("text-grow");

        // reset ball tube color
        challengesController.ResetTubeColor();
        currentPage = Page.Home;
    }

    public void _Update()
    {
        if (currentPage == Page.Home)
        {
            Vector2 a = fingerTransform.anchoredPosition;
            // PingPong bounces time*1.3 between 0 and 1, Juice eases it, and subtracting 0.5
            // before scaling by 550 centres the sweep: an eased 0 gives x = -275 and an eased 1
            // gives x = 275. y is kept.
            a.x = (-0.5f + Tools.Juice(Mathf.PingPong(Time.time * 1.3f, 1f), Tools.Flavor.SMOOTH)) * 550;
            fingerTransform.anchoredPosition = a;
        }
        else if (currentPage == Page.After && reviveTimeLeft > 0f)
        {
            reviveTimeLeft -= Time.deltaTime;
            // The fill grows as time runs out: with 5.3 s left it is 0, with 2.8 s left 0.5, and
            // with 0.3 s left 1, matching the 0.3 s threshold below.
            float perc = (5.3f - reviveTimeLeft) / 5f;
            reviveFill.fillAmount = perc;
            // Fires at 0.3 s left because OnReviveExpiration(false) itself waits 0.3 s before the
            // frost, so the frost starts about when the timer reaches zero; the latch keeps later
            // frames from firing it again.
            if (reviveTimeLeft <= 0.3f && !reviveAlmostDone)
            {
                StartCoroutine(OnReviveExpiration(false));
                reviveAlmostDone = true;
            }
        }

        // loading icon
        if (loading)
        {
            loadingIcon._Update();
        }
    }

    /// <summary>
    /// The flag blocks double taps. A tap that only closes a panel or starts no round leaves it
    /// true; otherwise only OnReviveExpiration and _FinishChallengeBackToMenu set it to true again.
    /// </summary>
    public void OnStartButton()
    {
        if (!startButtonClickable)
            return;

        startButtonClickable = false;
        Debug.Log("start btn " + startButtonObject.active);

        // if challenge active, show play level panel
        if (challengesController.GetChallengeActive())
        {
            challengesController.OnLevelMenuStartButton();
            startButtonObject.SetActive(false);
            Debug.Log("disable");
            fingerInstruction.SetActive(false);

        }
        else
        {
            // With no panel out the tap tries to start a round; otherwise it closes whichever
            // panel is out, challenges first, and re-arms the button because no round began.
            bool hasNoPanelsOut = !challengesController.GetChallengePanelOut() && !shopController.GetShopPanelOut();
            if (hasNoPanelsOut)
            {
                bool roundDidStart = gameController.TryStartRound();
                // If the round did not start, the start button stays visible and clickable.
                if (roundDidStart)
                    startButtonObject.SetActive(false);
                else
                    startButtonClickable = true;
            }
            else if (challengesController.GetChallengePanelOut())
            {
                challengesController.OnChallengeButton();
                startButtonClickable = true;
            }
            else if (shopController.GetShopPanelOut())
            {
                shopController.OnShopButton();
                startButtonClickable = true;
            }
        }
    }

    /// <summary>
    /// A tap ends the revive offer without the extra 0.3 s wait a timeout gets.
    /// </summary>
    public void OnContinueTapped()
    {
        Debug.Log("continue tapped");
        StartCoroutine(OnReviveExpiration(true));
    }

    /// <summary>
    /// Takes the timeout path at once, without waiting for the countdown.
    /// </summary>
    public void ImmediateEndRound()
    {
        StartCoroutine(OnReviveExpiration(false));
    }

    /// <summary>
    /// Closes a revive offer: StopRevive latches the countdown off, the revive overlay fades out,
    /// the frost plays in and GameController.PanUp runs; 0.4 s later the start button is re-armed
    /// and the app is told the round ended. The untapped path waits 0.3 s so the fade-out shows
    /// before the frost.
    /// </summary>
    private IEnumerator OnReviveExpiration(bool tapped)
    {
        restartButtonObject.SetActive(false);
        StopRevive();
        reviveFadeAnim.Play("revive-fade-out");
        continueTextAnim.Play("continue-text-out");
        if (!tapped)
            yield return new WaitForSeconds(0.3f);
        frostAnim.gameObject.SetActive(true);
        frostAnim.Play("frost-in", PlayMode.StopAll);

        gameController.PanUp();

        yield return new WaitForSeconds(0.4f);
        // Re-armed only after the 0.4 s wait, so taps during the transition are still ignored.
        startButtonClickable = true;
        appController.OnEndRound();
    }

    /// <summary>
    /// Maps a challenge level index to the count that fills the progress bar; the first group is
    /// distance levels and the second point-goal levels, matching the two slider groups in
    /// StartGame and HideRevive. Any unlisted index, such as a color-zone level, leaves
    /// totalDistance unchanged.
    /// </summary>
    public void SetTotalDistance(int levelIndex)
    {
        switch (levelIndex)
        {
            // progress bar
            case 0:
                totalDistance = 10;
                break;

            case 9:
                totalDistance = 40;
                break;

            case 12:
                totalDistance = 60;
                break;

            case 17:
                totalDistance = 20;
                break;

            case 18:
                totalDistance = 50;
                break;

            case 20:
                totalDistance = 45;
                break;

            case 23:
                totalDistance = 60;
                break;

            case 26:
                totalDistance = 50;
                break;

            case 33:
                totalDistance = 40;
                break;

            case 38:
                totalDistance = 50;
                break;

            case 40:
                totalDistance = 50;
                break;

            case 41:
                totalDistance = 50;
                break;

            case 43:
                totalDistance = 51;
                break;

            // point goal
            case 1:
                totalDistance = 5;
                break;

            case 10:
                totalDistance = 15;
                break;

            case 15:
                totalDistance = 15;
                break;

            case 19:
                totalDistance = 20;
                break;

            case 24:
                totalDistance = 25;
                break;

            case 25:
                totalDistance = 30;
                break;

            case 27:
                totalDistance = 7;
                break;

            case 28:
                totalDistance = 30;
                break;

            case 37:
                totalDistance = 25;
                break;

            case 47:
                totalDistance = 10;
                break;
            
        }
    }

    /// <summary>
    /// Normal mode hides the home texts and grows the running score; a challenge shows only the HUD
    /// element its level uses. Either way currentPage becomes Null, which blocks the shop and
    /// challenges buttons during play.
    /// </summary>
    public void StartGame()
    { 
        if (!challengesController.GetChallengeActive())
        {
            
            fingerInstruction.SetActive(false);

            bestText.gameObject.GetComponent<Animation>().Play("text-shrink");
            titleText.gameObject.GetComponent<Animation>().Play("text-shrink");
            settingsAnimation.gameObject.GetComponent<Animation>().Play("text-shrink");
            
            challengesController.OnStartGame();
            shopController.OnStartGame();

            // set active to true, then play (so animation works)
            scoreText.gameObject.SetActive(true);
            scoreText.gameObject.GetComponent<Animation>().Play("text-grow");
            // With a zero goal any later SetProgressPerc divides by zero; SetSliderPos draws NaN
            // as 0 and clamps infinity to 1.
            totalDistance = 0;
        }
        else
        {
            // level specific setup
            int index = challengesController.GetCurrentLevel();
            Debug.Log("select level index: " + index);
            // Level indices fall into four HUD groups; an index in none of them shows no HUD
            // element. The two slider groups must match SetTotalDistance or the bar fills against
            // a stale goal.
            switch (index)
            {
                // points
                case 2:
                case 3:
                case 5:
                case 6:
                case 7:
                case 11:
                case 13:
                case 14:
                case 16:
                case 21:
                case 29:
                case 31:
                case 32:
                case 35:        
                case 36:     
                case 42:      
                case 44: 
                case 46:
                case 49:
                    // animate points scored thing
                    pointsScoredText.gameObject.SetActive(true);
                    pointsScoredText.gameObject.GetComponent<Animation>().Play("text-grow");
                    break;

                // color zone
                case 4:
                case 8:
                case 22:
                case 30:
                case 34:
                case 39:
                case 45:
                case 48:
                    colorZoneText.gameObject.SetActive(true);
                    colorZoneText.gameObject.GetComponent<Animation>().Play("text-grow");
                    break;

                // distance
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
                    progressSlider.gameObject.SetActive(true);
                    progressSlider.gameObject.GetComponent<Animation>().Play("text-grow");
                    // The slider handle shows the currently equipped ball.
                    handleImage.sprite = shopController.GetCurrentBallSprite();
                    break;
                // points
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
                    // animate points goal thing
                    progressSlider.gameObject.SetActive(true);
                    progressSlider.gameObject.GetComponent<Animation>().Play("text-grow");
                    handleImage.sprite = shopController.GetCurrentBallSprite();
                    break;
            }
        }

        currentPage = Page.Null;
    }

    /// <summary>
    /// Swaps the level's HUD for the completion text, reusing the object that ShowRevive fills with
    /// "FAIL".
    /// </summary>
    public void FinishChallenge()
    {
        pointsScoredText.gameObject.SetActive(false);
        colorZoneText.gameObject.SetActive(false);
        progressSlider.gameObject.SetActive(false);

        levelFailText.text = "COMPLETE!";
        levelFailText.gameObject.SetActive(true);
    }

    /// <summary>
    /// Turns a count into a fraction and animates to it; for example 15 platforms with
    /// totalDistance 40 slides to 0.375. Counts past the goal draw as 1 because SetSliderPos
    /// clamps.
    /// </summary>
    public void SetProgressPerc(int platformCount)
    {
        float perc = (float)platformCount / totalDistance;
        StartCoroutine(SlideProgressPerc(perc));
    }

    /// <summary>
    /// Eases from the last drawn value to toPerc over 0.15 s, one step per frame, then snaps to
    /// toPerc so the end value is exact even when the last frame overshoots. Overlapping slides
    /// both write progressValue; the one that finishes last sets the final value.
    /// </summary>
    private IEnumerator SlideProgressPerc(float toPerc)
    {
        float fromPerc = progressValue;

        float time = 0f;
        float dur = 0.15f;

        while (time < dur)
        {
            time += Time.deltaTime;
            float perc = Tools.Juice(time / dur);
            progressValue = Mathf.Lerp(fromPerc, toPerc, perc);
            SetSliderPos(progressValue);
            yield return new WaitForEndOfFrame();
        }

        progressValue = toPerc;
        SetSliderPos(progressValue);
    }

    /// <summary>
    /// Places the handle and sets the mask fill for a fraction; NaN from a zero goal is drawn as 0.
    /// </summary>
    private void SetSliderPos(float value)
    {
        if (float.IsNaN(value))
        {
            value = 0f;
        }

        // limit value between 0 and 1
        value = Mathf.Clamp(value, 0f, 1f);

        // The handle and the mask fill below both use the clamped value.
        Vector2 anchorPosition = sliderEndpoints[0].anchoredPosition 
            + Vector2.right * (sliderEndpoints[1].anchoredPosition.x - sliderEndpoints[0].anchoredPosition.x) * value;
        

        // If an endpoint gives a NaN coordinate the handle stays where it was, but the fill below
        // is still set.
        if (!float.IsNaN(anchorPosition.x) && !float.IsNaN(anchorPosition.y))
        {
            handleImage.gameObject.GetComponent<RectTransform>().anchoredPosition = anchorPosition;
        }

        
        progressMask.fillAmount = value;

    }

    /// <summary>
    /// Clears every menu element so only the unlock view remains, then shows the use button 0.7 s
    /// later.
    /// </summary>
    public void ShowUnlockBall()
    {
        Debug.Log("hide for show unlock");
        shopController.gameObject.SetActive(false);
        challengesController.gameObject.SetActive(false);
        removeAdsButtonObject.SetActive(false);
        leaderboardButtonObject.SetActive(false);
        startButtonObject.SetActive(false);
        restartButtonObject.SetActive(false);
        fingerInstruction.SetActive(false);
        titleText.gameObject.SetActive(false);
        scoreText.gameObject.SetActive(false);
        bestText.gameObject.SetActive(false);
        settingsAnimation.gameObject.SetActive(false);

        challengesController.OnShowUnlock();

        StartCoroutine(_ShowUnlockBall());
    }

    private IEnumerator _ShowUnlockBall()
    {

        yield return new WaitForSeconds(0.7f);
        // show use button
        unlockUseButton.transform.parent.gameObject.SetActive(true);
        // The clip plays on the parent, which holds the button.
        unlockUseButton.transform.parent.gameObject.GetComponent<Animation>().Play("text-grow");
    }

    /// <summary>
    /// Equips the ball being unlocked, hides the unlock view and returns home with input
    /// re-enabled. Clearing firstRound first makes BackToStart show score and best instead of the
    /// title.
    /// </summary>
    public void OnUnlockUseButton()
    {
        Debug.Log("equip");
        shopController.OnBallButton(gameController.currentUnlockingIndex);
        unlockUseButton.transform.parent.gameObject.SetActive(false);
        gameController.HideUnlockBall();
        appController.firstRound = false;
        if (gameController.shouldRelayerAfterEquip)
        {
            // ReLayer runs only when GameController flagged it, and before BackToStart rebuilds
            // the home page.
            challengesController.ReLayer(false);
        }
        BackToStart(true);
        // Hiding the challenges for the unlock stopped any pending refresh of their circles.
        challengesController.UpdatePanel();
    }

    public void ShowFinishChallenge()
    {
        StartCoroutine(_ShowFinishChallenge());
    }

    /// <summary>
    /// After is set only after 0.3 s; until then _Update does not tick the revive timer.
    /// </summary>
    private IEnumerator _ShowFinishChallenge()
    {
        yield return new WaitForSeconds(0.3f);
        currentPage = Page.After;
    }

    /// <summary>
    /// With alreadyRevived true no countdown starts; in a challenge the FAIL text shows either way.
    /// </summary>
    public void ShowRevive(bool newBest, bool alreadyRevived)
    {
        if (!alreadyRevived)
            StartCoroutine(_ShowRevive(newBest, alreadyRevived));

        if (challengesController.GetChallengeActive())
        {
            levelFailText.text = "FAIL";
            levelFailText.gameObject.SetActive(true);
        }

        
    }

    /// <summary>
    /// Removes the revive overlay and restores the HUD for the current mode, using the same level
    /// groups as StartGame but without the grow clips; currentPage goes back to Null.
    /// </summary>
    public void HideRevive()
    {
        restartButtonObject.SetActive(false);
        reviveImage.gameObject.SetActive(false);
        levelFailText.gameObject.SetActive(false);

        // instruction text
        // standard mode
        if (!challengesController.GetChallengeActive())
        {
            scoreText.gameObject.SetActive(true);
        }
        else
        {
            // level specific setup
            int index = challengesController.GetCurrentLevel();
            Debug.Log("select level index: " + index);
            switch (index)
            {
                // points
                case 2:
                case 3:
                case 5:
                case 6:
                case 7:
                case 11:
                case 13:
                case 14:
                case 16:
                case 21:
                case 29:
                case 31:
                case 32:
                case 35:        
                case 36:     
                case 42:      
                case 44: 
                case 46:
                case 49:
                    // animate points scored thing
                    pointsScoredText.gameObject.SetActive(true);
                    break;

                // color zone
                case 4:
                case 8:
                case 22:
                case 30:
                case 34:
                case 39:
                case 45:
                case 48:
                    colorZoneText.gameObject.SetActive(true);
                    break;

                // distance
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
                    progressSlider.gameObject.SetActive(true);
                    handleImage.sprite = shopController.GetCurrentBallSprite();
                    break;
                // points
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
                    // animate points goal thing
                    progressSlider.gameObject.SetActive(true);
                    handleImage.sprite = shopController.GetCurrentBallSprite();
                    break;
            }
        }

        currentPage = Page.Null;
    }

    /// <summary>
    /// Shows a popup and counts it; BackToStart and BackToLevel reset the count.
    /// </summary>
    public void ShowRecordText(string text)
    {
        recordText.text = text;
        recordText.gameObject.SetActive(true);
        recordText.GetComponent<Animation>().Play("text-grow");
        recordPopupsActiveCount++;
    }

    /// <summary>
    /// Ends an offer on every path: -1 stops _Update ticking, and the latch stops both the timeout
    /// check and the countdown coroutine.
    /// </summary>
    public void StopRevive()
    {
        reviveTimeLeft = -1;
        reviveAlmostDone = true;
        restartButtonObject.SetActive(false);
    }

    /// <summary>
    /// Switches to After so _Update can run the revive timer once reviveTimeLeft is positive.
    /// </summary>
    public void EndGame()
    {
        currentPage = Page.After;
    }

    // animation controlled

    public void StartFrostToLevel()
    {
        // FrostToLevel then clears the menu texts under the frost and plays it out.
        frostAnim.gameObject.SetActive(true);
        frostAnim.Play("frost-in");
    }

    public void FrostToLevel()
    {
        bestText.gameObject.SetActive(false);
        titleText.gameObject.SetActive(false);
        scoreText.gameObject.SetActive(false);
        pointsScoredText.gameObject.SetActive(false);
        colorZoneText.gameObject.SetActive(false);
        progressSlider.gameObject.SetActive(false);
        // Resets the Slider component itself; the visible handle and mask are driven by
        // SetSliderPos, not by this value.
        progressSlider.value = 0;
        settingsAnimation.gameObject.SetActive(false);

        frostAnim.Play("frost-out");
    }

    public void FinishChallengeBackToMenu()
    {
        StartCoroutine(_FinishChallengeBackToMenu());
    }

    /// <summary>
    /// The frost covers the screen for 0.5 s, then the menu, challenge state and game are rebuilt
    /// behind it before the frost plays out. The review prompt is tried only when no timed ad will
    /// show, so both are never offered together.
    /// </summary>
    private IEnumerator _FinishChallengeBackToMenu()
    {
        frostAnim.gameObject.SetActive(true);
        frostAnim.Play("frost-in");

        yield return new WaitForSeconds(0.5f);

        bool willShowAd = appController.TryShowTimedAdAfterChallengeWin();
        if (!willShowAd)
        {
            appController.TryShowReviewNag();
        }

        BackToStart(false);
        challengesController.OnBackFromFinished(true);
        gameController._Restart(false, "0123456", true, appController.interstitialDuringChallenge, true);
        frostAnim.Play("frost-out");

        startButtonClickable = true;
    }

    public void CancelLevelMenu()
    {
        StartCoroutine(FrostToLevelMenu());
    }

    /// <summary>
    /// Same frost cover, but it only rebuilds the home page: no ad, review or restart, and the
    /// start button input is left as it was.
    /// </summary>
    private IEnumerator FrostToLevelMenu()
    {
        frostAnim.gameObject.SetActive(true);
        frostAnim.Play("frost-in");

        yield return new WaitForSeconds(0.5f);


        BackToStart(false);

        frostAnim.Play("frost-out");
    }

    // root text animation

    public void BackToStart(bool enableStartButton)
    {
        restartButtonObject.SetActive(false);
        reviveImage.gameObject.SetActive(false);
        titleText.gameObject.SetActive(false);

        // menu startup
        {
            // activate menu buttons
            shopController.gameObject.SetActive(true);
            challengesController.gameObject.SetActive(true);
            
            leaderboardButtonObject.SetActive(true);
            if (!appController.isPremium)
            {
                removeAdsButtonObject.SetActive(true);
            }
        }


        // set top texts
        {
            levelFailText.gameObject.SetActive(false);
            pointsScoredText.gameObject.SetActive(false);
            colorZoneText.gameObject.SetActive(false);
            progressSlider.gameObject.SetActive(false);
            if (!appController.firstRound)
            {
                scoreText.gameObject.SetActive(true);
                scoreText.GetComponent<Animation>().Play("text-grow");
                bestText.GetComponent<Animation>().Play("text-grow");
            }
            else
            {
                // top title
                titleText.gameObject.SetActive(true);
                titleText.GetComponent<Animation>().Play("text-grow");

            }
        }

        challengesController.OnBackToStart();
        shopController.OnBackToStart();

        // Runs while totalDistance still holds the old goal, so 0/goal gives 0; if the goal was
        // already 0, the NaN is drawn as 0.
        SetProgressPerc(0);
        totalDistance = 0;
        if (!appController.firstRound)
        {
            bestText.gameObject.SetActive(true);
        }
        

        settingsAnimation.gameObject.SetActive(true);
        settingsAnimation.gameObject.GetComponent<Animation>().Play("text-grow");

        recordPopupsActiveCount = 0;

        frostAnim.Play("frost-out");

        if (enableStartButton)
        {
            StartCoroutine(gameController.WaitThenEnableInput());
        }

        fingerInstruction.SetActive(true);
        currentPage = Page.Home;
    }

    /// <summary>
    /// Started as a coroutine; it only shows the button and leaves startButtonClickable as it is.
    /// </summary>
    public IEnumerator WaitThenEnableStartButton(float t = 0.3f)
    {
        yield return new WaitForSeconds(t);
        startButtonObject.SetActive(true);
    }

    public void SetStartButtonActive(bool value)
    {
        startButtonObject.SetActive(value);
    }

    /// <summary>
    /// Like BackToStart, but it always shows score and best, calls OnBackFromFinished(false)
    /// instead of challengesController.OnBackToStart, and never re-enables input.
    /// </summary>
    public void BackToLevel()
    {
        // clean for back out
        Debug.Log("menu back to level (after doing level)");
        restartButtonObject.SetActive(false);
        reviveImage.gameObject.SetActive(false);
        titleText.gameObject.SetActive(false);

        // menu startup
        {
            // activate menu buttons
            shopController.gameObject.SetActive(true);
            challengesController.gameObject.SetActive(true);
            
            leaderboardButtonObject.SetActive(true);
            if (!appController.isPremium)
            {
                removeAdsButtonObject.SetActive(true);
            }
        }

        // set top texts
        {
                levelFailText.gameObject.SetActive(false);
                pointsScoredText.gameObject.SetActive(false);
                colorZoneText.gameObject.SetActive(false);
                progressSlider.gameObject.SetActive(false);
                scoreText.gameObject.SetActive(true);
                bestText.gameObject.SetActive(true);
                scoreText.GetComponent<Animation>().Play("text-grow");
                bestText.GetComponent<Animation>().Play("text-grow");
        }
        settingsAnimation.gameObject.SetActive(true);
        settingsAnimation.gameObject.GetComponent<Animation>().Play("text-grow");
        challengesController.OnBackFromFinished(false);

        shopController.OnBackToStart();

        SetProgressPerc(0);
        totalDistance = 0;

        recordPopupsActiveCount = 0;

        frostAnim.Play("frost-out");

        fingerInstruction.SetActive(true);
        currentPage = Page.Home;
    
    }

    public void UpdateStarText()
    {
        // Concatenating with an empty string turns the count into text.
        starText.text = string.Empty + appController.coinCount;
    }

    /// <summary>
    /// Wraps colorZone into the remap table's range by repeated subtraction (with 7 entries, 16
    /// becomes 2), then maps it through platformColorRemap when remap is set. The result picks both
    /// the word and the color: 0 to 6 have names, other values keep the previous word but still
    /// index colorZoneColors. A negative colorZone is not wrapped.
    /// </summary>
    public void SetColorTextZone(int colorZone, bool remap)
    {
        while (colorZone >= gameController.platformColorRemap.Length)
        {
            colorZone -= gameController.platformColorRemap.Length;
        }
        int i = remap ? gameController.platformColorRemap[colorZone] : colorZone;

        switch (i)
        {
            case 0:
                colorZoneText.text = "blue";
                break;
            case 1:
                colorZoneText.text = "green";
                break;
            case 2:
                colorZoneText.text = "red";
                break;
            case 3:
                colorZoneText.text = "pink";
                break;
            case 4:
                colorZoneText.text = "orange";
                break;
            case 5:
                colorZoneText.text = "teal";
                break;
            case 6:
                colorZoneText.text = "yellow";
                break;
            
        }
        colorZoneText.color = colorZoneColors[i];
    }

    /// <summary>
    /// A colorZone other than -1 marks a zone change: only the zone text updates and the score is
    /// ignored. Otherwise the score goes to the challenge counter during a challenge, or to the
    /// main score text.
    /// </summary>
    public void UpdateScore(int score, bool newBest, int colorZone)
    {
        if (colorZone != -1)
        {
            SetColorTextZone(colorZone, true);
            return;
        }

        // set value while close
        if (challengesController.GetChallengeActive())
        {
            pointsScoredText.text = string.Empty + score;
        }
        else
            scoreText.text = string.Empty + score;
    }

    public void UpdateBestScore(int score)
    {
        bestText.text = "best: " + score;
    }

    public void OnSettingsButton()
    {
        if (!settingsOpen)
        {
            settingsAnimation.Play("settings-open");
        }
        else
        {
            settingsAnimation.Play("settings-close");
        }

        settingsOpen = !settingsOpen;

        PlayButtonSound();
    }

    /// <summary>
    /// Sets the leaderboard holder's bottom offset to 0, keeping its left offset, to take up the
    /// space the hidden button leaves.
    /// </summary>
    public void RemoveRemoveAdsButton()
    {
        removeAdsButtonObject.SetActive(false);
        leaderButtonHolder.offsetMin = new Vector2(leaderButtonHolder.offsetMin.x, 0);
    }

    /// <summary>
    /// Saves both toggles, makes the panel ignore taps at once and disables it after 0.166 s so the
    /// out clip can play. Game input is enabled now and again when the panel is disabled.
    /// </summary>
    public void OnHideSettings()
    {
        appController.SaveSoundEnabled();
        appController.SaveVibrationEnabled();
        settingsPanel.raycastTarget = false;
        settingsPanelAnim.Play("settings-out");

        StartCoroutine(WaitThenSetActive(0.166f, settingsPanel.gameObject, false));

        PlayButtonSound();
        // end screen input
        gameController.SetInputEnabled(true);
    }

    /// <summary>
    /// Ignored while currentPage is Null, as after StartGame or HideRevive; setting Null here also
    /// stops a second tap reaching HideForShop until OnCloseShop sets Home.
    /// </summary>
    public void OnShopButton()
    {
        if (currentPage == Page.Null)
        {
            return;
        }
        gameController.HideForShop();
        fingerInstruction.SetActive(false);
        

        PlayButtonSound();

        currentPage = Page.Null;
    }

    public void OnCloseShop()
    {
        fingerInstruction.SetActive(true);
        currentPage = Page.Home;
    }

    /// <summary>
    /// Only shows a record popup with fixed text; ignored while currentPage is Null.
    /// </summary>
    public void OnChallengesButton()
    {
        if (currentPage == Page.Null)
        {
            return;
        }
        
        ShowRecordText("Challenges\nComing Soon!");

        PlayButtonSound();
    }

    public void OnGamecenterButton()
    {
        appController.ShowLeaderboard();

        PlayButtonSound();
    }



    /// <summary>
    /// Saves at once; the click plays after the toggle, so it is heard only when sound was just
    /// turned on.
    /// </summary>
    public void OnSoundButton()
    {
        appController.soundEnabled = !appController.soundEnabled;
        appController.SaveSoundEnabled();

        int i = appController.soundEnabled ? 1 : 0;
        soundButtonImage.sprite = soundButtonSprites[i];

        PlayButtonSound();
    }

    /// <summary>
    /// Vibrate runs after the toggle, so the phone buzzes only when vibration was just turned on.
    /// </summary>
    public void OnVibrateButton()
    {
        appController.vibrationEnabled = !appController.vibrationEnabled;
        appController.SaveVibrationEnabled();

        int i = appController.vibrationEnabled ? 1 : 0;
        vibrateButtonImage.sprite = vibrateButtonSprites[i];

        Vibrate();
    }



    public void OnRestoreButton()
    {
        appController.RestorePurchases();

        PlayButtonSound();
    }

    /// <summary>
    /// Refreshes the invert-controls label before the panel grows in, makes the frost catch taps so
    /// the menu behind is blocked, and pins the scroll to the top.
    /// </summary>
    public void OnInfoButton()
    {
        // modify text
        string basic = "Invert Controls: ";
        if (appController.controlsInverted)
        {
            controlsInvertedText.text = basic + "ON";
            controlsInvertedText.transform.parent.gameObject.GetComponent<Image>().color = colorZoneColors[6];
        }
        else
        {
            controlsInvertedText.text = basic + "OFF";
            controlsInvertedText.transform.parent.gameObject.GetComponent<Image>().color = Color.white;
        }
        infoAnim.Play("text-grow");
        infoFrostAnim.Play("black-frost-in");
        infoFrostAnim.gameObject.GetComponent<Image>().raycastTarget = true;
        StartCoroutine(WaitThenSetInfoScrollPos());
        PlayButtonSound();
    }

    /// <summary>
    /// Sets the scroll to the top every frame for 0.3 s while the panel grows in, then once more at
    /// the end.
    /// </summary>
    private IEnumerator WaitThenSetInfoScrollPos()
    {
        float dur = 0.3f;
        float time = 0f;
        while (time < dur)
        {
            time += Time.deltaTime;
            infoScroll.verticalNormalizedPosition = 1f;
            yield return new WaitForEndOfFrame();
        }

        infoScroll.verticalNormalizedPosition = 1f;
    }

    /// <summary>
    /// Turning raycastTarget off lets taps reach the menu again.
    /// </summary>
    public void OnHideInfo()
    {
        infoAnim.Play("text-shrink");
        infoFrostAnim.Play("black-frost-out");
        infoFrostAnim.gameObject.GetComponent<Image>().raycastTarget = false;
        PlayButtonSound();
    }



    public void OnLeaderboardButton()
    {
        appController.ShowLeaderboard();
        PlayButtonSound();
    }

    public void OnRemoveAdsButton()
    {
        appController.PurchaseNoAds();
        PlayButtonSound();
    }



    public void OnSyraroButton()
    {
        appController.OpenSyraroInstagram();
        PlayButtonSound();
    }

    public void OnPrivacyPolicyButton()
    {
        Application.OpenURL("http://studio.example/terms/privacypolicy.html");
    }



    /// <summary>
    /// Flips and saves the setting, then styles the label the same way OnInfoButton does.
    /// </summary>
    public void OnInvertControlsButton()
    {
        appController.controlsInverted = !appController.controlsInverted;
        appController.SaveControlsInverted();

        // modify text
        string basic = "Invert Controls: ";
        if (appController.controlsInverted)
        {
            controlsInvertedText.text = basic + "ON";
            controlsInvertedText.transform.parent.gameObject.GetComponent<Image>().color = colorZoneColors[6];
        }
        else
        {
            controlsInvertedText.text = basic + "OFF";
            controlsInvertedText.transform.parent.gameObject.GetComponent<Image>().color = Color.white;
        }

        PlayButtonSound();
    }

    /// <summary>
    /// Turns each character into its offset from '0', so "31" gives {3, 1, 0, 0, 0, 0, 0}. The
    /// array always has seven slots: a shorter string leaves zeros at the end, and one longer than
    /// seven throws IndexOutOfRangeException. Non-digit characters give values outside 0 to 9.
    /// </summary>
    public int[] GetColorOrder(string orderString)
    {
        int[] ints = new int[7];

        int i = 0;
        foreach (char digit in orderString)
        {
            int val = digit - '0';
            ints[i] = val;
            ++i;
        }

        return ints;
    }



    // loading

    public void ShowLoadingIcon()
    {
        loadingIcon.Show();
        blackFrost.SetActive(true);
        blackFrost.GetComponent<Animation>().Play("black-frost-in");
        loading = true;
    }

    /// <summary>
    /// Hides the icon and starts the fade-out; the frost object is disabled 0.2 s later, after the
    /// out clip has started.
    /// </summary>
    public void HideLoadingIcon()
    {
        loadingIcon.Hide();
        StartCoroutine(WaitThenDisableBlackFrost());
        blackFrost.GetComponent<Animation>().Play("black-frost-out");
        loading = false;
    }

    private IEnumerator WaitThenDisableBlackFrost()
    {
        yield return new WaitForSeconds(0.2f);
        blackFrost.SetActive(false);
    }

    // internal

    private IEnumerator WaitThenSetActive(float duration, GameObject obj, bool active)
    {
        yield return new WaitForSeconds(duration);
        gameController.SetInputEnabled(true);
        obj.SetActive(active);
    }

    private IEnumerator WaitThenEnableGameInput(float duration)
    {
        yield return new WaitForSeconds(duration);
        gameController.SetInputEnabled(true);
    }

    

    // alerts

    public void UpdateAlerts()
    {
    }

    
    // progress and color update on buttons

    private void UpdateMenuButtonsProgress()
    {
        
    }

    private void UpdateMenuButtonsColor()
    {
        
    }

    /// <summary>
    /// After 0.3 s it stops if game input is already enabled again. Otherwise it shows the revive
    /// overlay, restart button and continue text, sets After, and starts the timer that _Update
    /// reads. It then counts 5 down to 1, one clip per second, quitting as soon as StopRevive or
    /// the timeout sets reviveAlmostDone.
    /// </summary>
    private IEnumerator _ShowRevive(bool newBest, bool alreadyRevived)
    {
        yield return new WaitForSeconds(0.3f);
        if (gameController.GetInputEnabled())
        {
            yield break;
        }

        reviveFill.fillAmount = 0;

        reviveFadeAnim.gameObject.SetActive(true);
        reviveFadeAnim.Play("revive-fade-in");

        continueTextAnim.Play("continue-text-in");

        
        restartButtonObject.SetActive(true);

        currentPage = Page.After;
        
        // ShowRevive starts this only with alreadyRevived false, so from there this branch always
        // runs.
        if (!alreadyRevived)
        {
            reviveImage.gameObject.SetActive(true);

            reviveTimeLeft = reviveDuration;
            reviveAlmostDone = false;

            int i = 5;
            while (i >= 1)
            {
                // maybe we already paid break
                if (reviveAlmostDone)
                {
                    yield break;
                }

                reviveText.text = string.Empty + i;
                reviveAnim.Play("revive-anim", PlayMode.StopAll);

                yield return new WaitForSeconds(1f);

                --i;
            }
            
        }
    }

    // sound

    public void PlayButtonSound()
    {
        _PlaySound(buttonSound);
    }

    /// <summary>
    /// Buzzes only when vibration is enabled in the app settings.
    /// </summary>
    private void Vibrate()
    {
        if (appController.vibrationEnabled)
        {
            Handheld.Vibrate();
        }
    }

    /// <summary>
    /// Plays only when sound is enabled; PlayOneShot lets quick clicks overlap instead of cutting
    /// each other off.
    /// </summary>
    private void _PlaySound(AudioClip clip)
    {
        if (appController.soundEnabled)
        {
            clipPlayer.PlayOneShot(clip);
        }
    }

    

}
