using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The ball shop: its button opens and closes the panel of 18 balls; an unlocked ball can be chosen
/// and becomes the one the player bounces, saved under SaveKeys.CurrentBallIndex.
/// </summary>
public class ShopController : MonoBehaviour
{
    [Header("Controllers")]
    [SerializeField] private AppController appController;
    [SerializeField] private GameController gameController;
    [SerializeField] private MenuController menuController;
    [SerializeField] private ChallengesController challengesController;

    [Header("Shop button and panel")]
    [SerializeField] private Button shopButton;
    [SerializeField] private Animation shopButtonAnimation;
    [SerializeField] private GameObject shopPanel;

    [Header("Balls, one entry each")]
    [SerializeField] private GameObject[] ballLocks;
    [SerializeField] private GameObject[] ballCurrentMarks;
    [SerializeField] private MeshRenderer[] ballPreviews;
    [SerializeField] private Sprite[] ballSprites;

    private int currentBallIndex;
    private bool shopPanelOut;
    // Set while the shop button is sent away for a round, when its taps are ignored.
    private bool buttonAway;

    /// <summary>
    /// Awake runs before any Start, so the saved ball is in place before the first level is laid.
    /// </summary>
    void Awake()
    {
        currentBallIndex = Native.GetKeychainInt(SaveKeys.CurrentBallIndex, 0);
        gameController.Show(currentBallIndex);
    }

    public void OnShopButton()
    {
        if (buttonAway)
            return;

        if (!shopPanelOut)
        {
            // Hides the game behind the panel.
            menuController.OnShopButton();
            shopButtonAnimation.Play("shop-button-pop-out");
            UpdateAll();
            shopPanel.SetActive(true);
        }
        else
        {
            shopButtonAnimation.Play("shop-button-pop-back");
            shopPanel.SetActive(false);
            gameController.Show(currentBallIndex);
            menuController.OnCloseShop();
            menuController.PlayButtonSound();
        }

        shopPanelOut = !shopPanelOut;
        challengesController.SetInteractable(!shopPanelOut);
    }

    public void OnBallButton(int index)
    {
        // Locked balls are refused.
        if (!appController.ballCompletions[index])
            return;

        currentBallIndex = index;
        Native.SetKeychainInt(SaveKeys.CurrentBallIndex, index);
        UpdateAll();
        menuController.PlayButtonSound();

        // With the shop open the game is hidden; closing the shop shows the new ball.
        if (!shopPanelOut)
            gameController.Show(index);
    }

    /// <summary>
    /// Refreshes each entry: the lock on the locked balls, the mark on the current one, and the
    /// preview's metallic and smoothness taken from the player's ball.
    /// </summary>
    public void UpdateAll()
    {
        for (int i = 0; i < ballLocks.Length; i++)
        {
            ballLocks[i].SetActive(!appController.ballCompletions[i]);
            ballCurrentMarks[i].SetActive(i == currentBallIndex);

            float metallic = 0f;
            float smoothness = 0f;
            gameController.GetMaterialValuesForBall(i, ref metallic, ref smoothness);
            ballPreviews[i].material.SetFloat("_Metallic", metallic);
            ballPreviews[i].material.SetFloat("_Glossiness", smoothness);
        }
    }

    public Sprite GetCurrentBallSprite()
    {
        return ballSprites[currentBallIndex];
    }

    public bool GetShopPanelOut()
    {
        return shopPanelOut;
    }

    public void SetOut(bool value)
    {
        shopPanelOut = value;
    }

    public void SetInteractable(bool value)
    {
        shopButton.interactable = value;
    }

    public void OnStartGame()
    {
        shopButtonAnimation.Play("shop-button-pop-away");
        buttonAway = true;
    }

    public void OnChallengeStart()
    {
        OnStartGame();
    }

    public void OnBackToStart()
    {
        shopButtonAnimation.Play("shop-button-pop-appear");
        shopPanel.SetActive(false);
        shopPanelOut = false;
        buttonAway = false;
    }
}
