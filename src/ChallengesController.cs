/*
 * Drives the challenge menu: a button showing overall completion, a grid of fifty level circles,
 * and a detail panel for the chosen level that starts it. Start spawns the circles and caches
 * their image, lock and number parts, and UpdateAll later recolors them from appController's
 * completion flags. Clicking a circle stores currentLevelIndex and fills the detail panel.
 * OnStartButton hands that index to gameController and sets startButtonTapped, which blocks the
 * other buttons until AfterStartButton clears it. The class also keeps the challenge layer and its
 * frost backdrop in the right sibling order, and sets the tube texture and text color zone from
 * the level index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChallengesController : MonoBehaviour
{

    [Header("Controllers")]
    [SerializeField]
    private AppController appController;
    [SerializeField]
    private GameController gameController;
    [SerializeField]
    private MenuController menuController;
    [SerializeField]
    private ShopController shopController;

    [Header("Challenges Button")]
    [SerializeField]
    private Button challengeButton;
    [SerializeField]
    private Text challengeButtonCompletionText;
    [SerializeField]
    private Image challengeButtonFillImage;
    [SerializeField]
    private Color[] challengeButtonFillColors;
        
    [Header("Panel")]
    [SerializeField]
    private Image challengePanelImage;

    [Header("Level panel")]
    [SerializeField]
    private GameObject levelPanel;
    [SerializeField]
    private Text levelPanelTitleText;
    [SerializeField]
    private Text levelPanelDescriptionText;
    [SerializeField]
    private Image levelPanelStartButtonImage;
    [SerializeField]
    private Color[] levelPanelStartButtonColors;
    [SerializeField]
    private string[] levelPanelTitles;
    [SerializeField]
    private string[] levelPanelDescriptions;

    [Header("Level menu")]
    [SerializeField]
    private Text levelMenuTitleText;

    [Header("Challenge Circles")]
    [SerializeField]
    private GridLayoutGroup challengePanelGridLayoutGroup; // parent
    [SerializeField]
    private Color[] challengePanelBackgroundColors;
    [SerializeField]
    private Color[] challengePanelCircleCompleteColors;
    [SerializeField]
    private Color challengePanelCircleDefaultColor;
    [SerializeField]
    private Color challengePanelCircleCurrentColor;
    private Image[] circleImages; // children
    private Image[] lockImages;
    private Text[] circleTexts;

    [Header("Challenge button prefab")]
    [SerializeField]
    private GameObject challengeButtonPrefab;
    [SerializeField]
    private Sprite completedSquareSprite;
    [SerializeField]
    private Image startButtonImage;

    [Header("Animation")]
    [SerializeField]
    private Animation challengeButtonAnimation;

    [Header("Tube")]
    [SerializeField]
    private Material tubeMaterial;
    [SerializeField]
    private Texture[] tubeTextures;

    /// <summary>
    /// Sizes the three circle arrays and the loop in Start, and is the denominator of the
    /// completion ratio.
    /// </summary>
    private int challengeCount = 50;
    /// <summary>
    /// Stays -1 until a circle is clicked; FinishChallenge and AfterStartButton index arrays with
    /// it, so a level must be chosen before they run.
    /// </summary>
    private int currentLevelIndex = -1;

    public bool challengeActive = false;
    private bool challengePanelOut = false;
    private int currentPageIndex = 0;
    /// <summary>
    /// Set by OnStartButton and only cleared at the end of AfterStartButton, so repeated taps
    /// during the start transition are ignored.
    /// </summary>
    private bool startButtonTapped = false;

    [Header("Revive")]
    [SerializeField]
    private Image reviveFillImage;
    [SerializeField]
    private Color reviveFillDefaultColor;

    [Header("Level, Menu UI")]
    [SerializeField]
    private Text pointsGoalText;

    [Header("Behind frost")]
    [SerializeField]
    private Image behindFrost;

    // BUTTON LINKS

    public void OnStartGame()
    {      
        challengeButtonAnimation.Play("challenges-button-pop-away");
    }

    public void OnBackToStart()
    {        
        challengeButtonAnimation.Play("challenges-button-pop-appear");
        reviveFillImage.color = reviveFillDefaultColor;
        challengePanelOut = false;
    }

    public void OnBackFromFinished(bool finished)
    {
        challengeButtonAnimation.Play("challenges-button-pop-appear-out");

        if (finished)
        {
            OnCancelButton();
        }

        reviveFillImage.color = reviveFillDefaultColor;

        levelMenuTitleText.transform.parent.gameObject.SetActive(false);

        behindFrost.gameObject.SetActive(true);

        challengePanelOut = true;

        shopController.SetInteractable(false);
    }

    public int ResetTubeColor()
    {
        // Unlocks one more tube texture per three completed challenges, capped at 15; with 10
        // complete, maxCount is 3.
        int maxCount = appController.challengesComplete / 3;
        maxCount = Mathf.Clamp(maxCount, 0, 15);

        // The integer overload of Random.Range excludes its upper bound, so the +1 makes rand run
        // from 0 to maxCount inclusive; tubeTextures needs at least maxCount+1 entries.
        int rand = Random.Range(0, maxCount + 1);

        tubeMaterial.mainTexture = tubeTextures[rand];

        return rand;
    }

    public void SetInteractable(bool value)
    {
        challengeButton.interactable = value;
    }

    public void SetOut(bool value)
    {
        challengePanelOut = value;
    }

    public void FinishChallenge()
    {
        menuController.FinishChallenge();
        // Marks the level that was started as done and persists it.
        appController.challengeCompletions[currentLevelIndex] = true;
        appController.SaveChallengeCompletions(currentLevelIndex);

        challengePanelOut = false;
        challengeActive = false;        
    }

    public void UpdatePanel()
    {
        UpdateAll(currentPageIndex);
    }

    public void ReLayer(bool challengeOut)
    {
        if (challengeOut)
        {
            behindFrost.gameObject.SetActive(true);
            // Moves this panel four places forward in its parent's draw order, then puts the frost
            // image just beneath it so the frost covers everything behind the panel and, with
            // raycastTarget on, catches its clicks.
            transform.SetSiblingIndex(transform.GetSiblingIndex() + 4);
            behindFrost.transform.SetSiblingIndex(transform.GetSiblingIndex() - 1);

            behindFrost.GetComponent<Animation>().Play("black-frost-in");
            behindFrost.raycastTarget = true;
        }
        else
        {
            // Moves the panel five places back and again puts the frost directly beneath it; the
            // frost stops catching clicks once it fades out.
            transform.SetSiblingIndex(transform.GetSiblingIndex() - 5);

            behindFrost.transform.SetSiblingIndex(transform.GetSiblingIndex() - 1);

            behindFrost.GetComponent<Animation>().Play("black-frost-out");            
            behindFrost.raycastTarget = false;
        }
    }
    
    // button events

    public void OnChallengeButton()
    {
        // Ignores taps while a level start is still in progress.
        if (startButtonTapped)
            return;

        // challengePanelOut still holds the old state here; it is flipped only after both branches
        // have run.
        if (!challengePanelOut)
        {
            challengeButtonAnimation.Play("challenges-button-pop-out");
            ShowLevelCircles(true);
            ShowLevelPanel(false);
            ReLayer(true);            
            menuController.SetStartButtonActive(false);            
        }
        else
        {
            challengeButtonAnimation.Play("challenges-button-pop-back");
            ReLayer(false);

            // Game input comes back after a 0.3 second wait instead of at once.
            StartCoroutine(gameController.WaitThenEnableInput(0.3f));
        }

        menuController.PlayButtonSound();
        challengePanelOut = !challengePanelOut;

        // The shop is usable only while the challenge panel is closed.
        shopController.SetInteractable(!challengePanelOut);
    }

    public void OnTitleButton(int index)
    {
        // Recolors the circles before the page index is recorded.
        UpdateChallengeCircles(index);

        currentPageIndex = index;
    }

    public void OnLevelButton(int index)
    {
        Debug.Log("level button " + index);

        ShowLevelCircles(false);
        UpdateLevelPanel(index);
        ShowLevelPanel(true);
        
        // Each circle's listener passes its own zero-based index, so circle "1" calls this with 0.
        levelPanel.GetComponent<Animation>().Play("level-panel-pop-in");
        menuController.PlayButtonSound();
        currentLevelIndex = index;
    }

    public void OnCancelButton()
    {
        // Blocked while a start is in progress, like the other panel buttons.
        if (startButtonTapped)
            return;
        
        ShowLevelPanel(false);
        ShowLevelCircles(true);
        menuController.PlayButtonSound();
    }

    public void OnStartButton()
    {
        if (startButtonTapped)
            return;


        // Uses whichever level was last clicked in the grid.
        menuController.SetTotalDistance(currentLevelIndex);
        gameController.RestartWithLevel(currentLevelIndex, false);
        challengePanelOut = false;
        challengeActive = true;
        // Cleared again only by AfterStartButton after its short wait.
        startButtonTapped = true;
        menuController.PlayButtonSound();
    }

    public void RestartChallenge()
    {
        Debug.Log("restart challenge");

        challengeActive = false;
        challengePanelOut = true;
        // Picks a random unlocked tube texture rather than the one tied to the level.
        ResetTubeColor();
        behindFrost.gameObject.SetActive(true);
    }

    public IEnumerator AfterStartButton(bool restart)
    {
        // ====== COLOR TUBE
        int texIndex = currentLevelIndex / 3;
        if (texIndex > 15)
            texIndex = 15;

        tubeMaterial.mainTexture = tubeTextures[texIndex];

        behindFrost.gameObject.SetActive(false);

        levelMenuTitleText.transform.parent.gameObject.SetActive(true);
        levelMenuTitleText.GetComponentInParent<Animation>().Play("text-1");

        challengeButtonAnimation.Play("challenges-button-pop-back-disappear");

        shopController.OnChallengeStart();

        // startButtonTapped stays set for 0.1 seconds after the start animations are launched.
        yield return new WaitForSeconds(0.1f);

        startButtonTapped = false;
    }

    public void OnLevelMenuStartButton()
    {
        gameController.StartLevelRound();

        levelMenuTitleText.transform.parent.gameObject.SetActive(true);
        levelMenuTitleText.GetComponentInParent<Animation>().Play("text-shrink");

        // ====== COLOR TEXT
        int texIndex = currentLevelIndex / 3;
        if (texIndex > 15)
            texIndex = 15;

        int zone = 0;

        // Maps each texture index to a color zone; texIndex 0 has no case, so levels 0 to 2 keep
        // zone 0.
        switch (texIndex)
        {
            case 1:
                zone = 3;
                break;

            case 2:
                zone = 4;
                break;

            case 3:
                zone = 0;
                break;

            case 4:
                zone = 5;
                break;

            case 5:
                zone = 1;
                break;

            case 6:
                zone = 2;
                break;

            case 7:
                zone = 6;
                break;

            case 8:
                zone = 2;
                break;

            case 9:
                zone = 0;
                break;

            case 10:
                zone = 3;
                break;

            case 11:
                zone = 4;
                break;

            case 12:
                zone = 0;
                break;

            case 13:
                zone = 5;
                break;

            case 14:
                zone = 1;
                break;

            case 15:
                zone = 2;
                break;
        }

        menuController.SetColorTextZone(zone, false);
    }
    
    public void OnShowUnlock()
    {
        Debug.Log("disable behindfrost for unlock");
        behindFrost.gameObject.SetActive(false);

    }

    // CALLBACKS

    public bool GetChallengePanelOut()
    {
        return challengePanelOut;
    }

    public bool GetChallengeActive()
    {
        return challengeActive;
    }

    public int GetCurrentPage()
    {
        // Returns -1 whenever no challenge is running, so callers can tell normal play apart.
        if (!challengeActive)
            return -1;

        return currentPageIndex;
    }

    public int GetCurrentLevel()
    {
        // Also -1 while no challenge is active, even though a level may already be selected.
        if (!challengeActive)
            return -1;

        return currentLevelIndex;
    }
    
    // progress bar init

    void Start()
    {
        // The three arrays are filled in parallel, so slot i in each belongs to circle i.
        circleImages = new Image[challengeCount];
        lockImages = new Image[challengeCount];
        circleTexts = new Text[challengeCount];

        for (int i = 0; i < challengeCount; i++)
        {
            // Spawn is a pool extension method (Pool.cs); each spawned button is parented to the
            // grid so the layout group arranges the fifty circles.
            GameObject circle = challengeButtonPrefab.Spawn(challengePanelGridLayoutGroup.transform);

            // set circle text
            Text circleText = circle.GetComponentInChildren<Text>();
            // Circles show one-based numbers while everything else uses zero-based indices.
            circleText.text = "" + (i + 1);

            // Copies the loop counter because a lambda captures the variable itself; capturing i
            // directly would make every button report the value i has after the loop ends.
            int levelIndex = i;
            circleText.gameObject.GetComponent<Button>().onClick.AddListener(() => OnLevelButton(levelIndex));

            circleImages[i] = circle.GetComponent<Image>();

            // Every child with an Image becomes the lock icon and every child with a Text becomes
            // the number label; if several children match, the last one wins.
            int childCount = circle.transform.childCount;
            for (int c = 0; c < childCount; c++)
            {
                Transform child = circle.transform.GetChild(c);

                if (child.gameObject.GetComponent<Image>() != null)
                    lockImages[i] = child.gameObject.GetComponent<Image>();

                else if (child.gameObject.GetComponent<Text>() != null)
                    circleTexts[i] = child.gameObject.GetComponent<Text>();
            }
             
        }

        // The first refresh waits 0.1 seconds rather than running inside Start.
        StartCoroutine(WaitThenUpdateAll(0));

        challengePanelOut = false;
        challengeActive = false;
    }

    // Update all progress bars in panel

    private IEnumerator WaitThenUpdateAll(int page)
    {
        yield return new WaitForSeconds(0.1f);

        UpdateAll(page);
    }

    private void UpdateAll(int pageIndex)
    {
        // amount of challenges complete
        challengeButtonCompletionText.text = appController.challengesComplete + "/" + challengeCount;
        // The cast avoids integer division, which would give 0 until every challenge was done; 25
        // of 50 gives 0.5, a half-filled bar colored midway between the two fill colors.
        float challengeRatio = (float) appController.challengesComplete / challengeCount;
        Color barColor = Color.Lerp(challengeButtonFillColors[0], challengeButtonFillColors[1], challengeRatio);
        challengeButtonFillImage.fillAmount = challengeRatio;
        challengeButtonFillImage.color = barColor;

        // update chal buttons based on page
        UpdateChallengeCircles(pageIndex);
    }

    private void UpdateChallengeCircles(int pageIndex)
    {
        pageIndex = 0;

            // Background and start-button colors are read from the first entries of their color
            // arrays.
            challengePanelImage.color = challengePanelBackgroundColors[pageIndex];

        levelPanelStartButtonImage.color = levelPanelStartButtonColors[pageIndex];

        // findNext is true at the start and again after each completed level, so the first
        // incomplete level and each incomplete level that directly follows a completed one are
        // marked current and unlocked, and the rest stay locked.
        bool findNext = true;
        // Example: flags true, false, false, true, false give complete, current, locked, complete,
        // current.
        for (int i = 0; i < challengeCount; i++)
        {
            bool complete = appController.challengeCompletions[i];
            
            if (findNext && !complete)
            {
                circleImages[i].color = challengePanelCircleCurrentColor;
                lockImages[i].gameObject.SetActive(false);
                circleTexts[i].gameObject.SetActive(true);
                circleTexts[i].color = Color.white;
                findNext = false;
            }
            else if (complete)
            {
                circleImages[i].color = challengePanelCircleCompleteColors[0];
                lockImages[i].gameObject.SetActive(false);
                circleTexts[i].gameObject.SetActive(true);
                circleTexts[i].color = Color.black;
                // Only completed circles get the square sprite; the other branches change color
                // and visibility but leave the sprite as it is.
                circleImages[i].sprite = completedSquareSprite;
                circleImages[i].type = Image.Type.Sliced;

                findNext = true;
            }
            else
            {
                // Locked circles hide their number and show the lock icon.
                circleImages[i].color = challengePanelCircleDefaultColor;
                lockImages[i].gameObject.SetActive(true);
                circleTexts[i].gameObject.SetActive(false);
                circleTexts[i].color = Color.black;
            }
        }
    }

    private void ShowLevelCircles(bool value)
    {
        // The grid and the level panel are swapped by turning whole objects on or off.
        challengePanelGridLayoutGroup.gameObject.SetActive(value);
    }

    private void ShowLevelPanel(bool value)
    {
        levelPanel.SetActive(value);
    }
    
    private void UpdateLevelPanel(int index)
    {
        // The title shows a one-based number; index must be within levelPanelDescriptions.
        levelPanelTitleText.text = "#" + (index + 1);
        levelPanelDescriptionText.text = levelPanelDescriptions[index];

        // The in-game level title reuses the description text rather than the panel title.
        levelMenuTitleText.text = levelPanelDescriptions[index];

        // The start button takes the completed color if this level has already been finished.
        startButtonImage.color = appController.challengeCompletions[index] ? challengePanelCircleCompleteColors[0]
            : challengePanelCircleDefaultColor;

        int points = 0;

        // Sets the points goal for levels that have one; cases that do not assign points, and any
        // index outside 0 to 49, leave it at 0.
        switch (index)
        {
            case 0:
                break;

            case 1:
                break;

            case 2: points = 50;
                break;

            case 3: points = 10;
                break;

            case 4:
                break;

            case 5: points = 15;
                break;

            case 6: points = 18;
                break;

            case 7: points = 100;
                break;

            case 8:
                break;

            case 9:
                break;


            case 10:
                break;

            case 11: points = 150;
                break;

            case 12:
                break;

            case 13: points = 100;
                break;

            case 14: points = 15;
                break;


            case 15:
                break;

            case 16: points = 200;
                break;

            case 17:
                break;

            case 18:
                break;

            case 19:
                break;
            
            
            
            case 20:
                break;

            case 21: points = 50;
                break;

            case 22:
                break;

            case 23:
                break;


            case 24:
                break;

            case 25:
                break;

            case 26:
                break;

            case 27:
                break;

            case 28:
                break;

            case 29: points = 300;
                break;

            case 30:
                break;


            case 31: points = 20;
                break;

            case 32: points = 100;
                break;

            case 33:
                break;

            case 34:
                break;

            case 35: points = 20;
                break;

            case 36: points = 10;
                break;

            case 37:
                break;

            case 38:
                break;

            case 39:
                break;


            case 40:
                break;

            case 41:
                break;

            case 42: points = 100;
                break;

            case 43:
                break;

            case 44: points = 300;
                break;

            case 45:
                break;

            case 46: points = 400;
                break;

            case 47:
                break;

            case 48:
                break;

            case 49:
                points = 500;
                break;
        }

        // Shows the goal as a suffix, for example "/50" for index 2 or "/0" when the level has no
        // goal.
        pointsGoalText.text = "/" + points;
    }
}
