/*
 * Runs the radial level progress indicator: a fill image, the level number, a "new best" label and
 * a background ring whose color depends on state. _Start, ToStart, ToGame and ToAfterMenu switch
 * between the menu, ready and in-game looks, and SetProgressPerc updates the fill during play.
 * Showing and hiding turn the whole GameObject on or off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProgressController : MonoBehaviour
{
    [SerializeField]
    private Image progSectorImage;
    [SerializeField]
    private Image backgroundImage;
    [SerializeField]
    private Text levelText;
    [SerializeField]
    private Text newBestText;
    [SerializeField]
    private Animation levelPopAnim;
    
    [SerializeField]
    private Color grayCircleGameColor;
    [SerializeField]
    private Color grayCircleAfterMenuColor;
    
    public void _Start(int currentLevel, Color color)
    {
        ToAfterMenu();
        SetProgressBarEnabled(false);
        SetProgressLevel(currentLevel, color);
    }

    public void Revive()
    {
        backgroundImage.color = grayCircleGameColor;
    }

    /// <summary>
    /// The indicator stays clickable at the start screen and ToGame makes it unclickable. With
    /// animateSlider, the fill drops to zero and the "level-reset" animation plays. Otherwise the
    /// level text and colors are refreshed at once.
    /// </summary>
    public void ToStart(bool animateSlider, int currentLevel, Color color)
    {
        backgroundImage.color = grayCircleGameColor;
        SetProgressBarEnabled(true);
        GetComponent<Button>().interactable = true;

        newBestText.gameObject.SetActive(false);
        newBestText.color = color;

        if (animateSlider)
        {
            progSectorImage.fillAmount = 0.0f;

            levelPopAnim.Play("level-reset", PlayMode.StopAll);
        }
        else
        {
            SetProgressLevel(currentLevel, color);
            progSectorImage.fillAmount = 0;
        }
    }

    public void SetProgressColor(Color color)
    {
        levelText.color = color;
        newBestText.color = color;
        progSectorImage.color = color;
    }

    public void ToGame()
    {
        backgroundImage.color = grayCircleGameColor;
        SetProgressBarEnabled(true);
        GetComponent<Button>().interactable = false;
    }

    public void Hide()
    {
        SetProgressBarEnabled(false);
    }
    public void Show()
    {
        SetProgressBarEnabled(true);
    }

    public void PopLevel(int index)
    {
        levelPopAnim.Play("level-pop-radial", PlayMode.StopAll);
    }


    public void ToAfterMenu()
    {
        backgroundImage.color = grayCircleAfterMenuColor;
    }

    public void SetProgressPerc(float perc)
    {
        // Rounds down to steps of 1/50. For example, perc 0.337 gives 16.85, truncated to 16, so
        // the fill is 0.32.
        float quantized = ((int)(50*perc))/50.0f;
        progSectorImage.fillAmount = quantized;
    }

    /// <summary>
    /// The active check stops the "new best" animation from restarting while the label is already
    /// showing.
    /// </summary>
    public void ShowNewBest()
    {
        if (newBestText.gameObject.active)
            return;

        newBestText.gameObject.SetActive(true);
        levelPopAnim.Play("new-best-anim", PlayMode.StopAll);
    }

    public void ShowLevelComplete(Color nextLevelColor)
    {
        levelPopAnim.Play("level-pop-radial", PlayMode.StopAll);
    }

    /// <summary>
    /// This turns the whole GameObject on or off, so Hide also stops any coroutine running on this
    /// component.
    /// </summary>
    private void SetProgressBarEnabled(bool value)
    {
        gameObject.SetActive(value);
    }

    private void SetProgressLevel(int level, Color color)
    {
        levelText.text = string.Empty + level;
        SetProgressColor(color);
    }

    /// <summary>
    /// Tweens the fill from its current value to zero over 0.25 s with SMOOTHER easing, then sets
    /// it to exactly 0 in case the last eased step fell short.
    /// </summary>
    private IEnumerator ResetSlider()
    {
        float start = progSectorImage.fillAmount;
        float stop = 0.0f;

        float time = 0.0f;
        float dur = 0.25f;

        while (time < dur)
        {
            time += Time.deltaTime;
            float perc = Tools.Juice(time / dur, Tools.Flavor.SMOOTHER);
            

            float value = Mathf.Lerp(start, stop, perc);

            progSectorImage.fillAmount = value;

            yield return new WaitForEndOfFrame();
        }

        progSectorImage.fillAmount = 0;
    }
}
