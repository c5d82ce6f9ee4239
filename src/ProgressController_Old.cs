/*
 * Shows level progress as a slider between two circles, the current level on the left and the next
 * level on the right. State methods recolor the right circle and the bar background for menu,
 * ready and in-game looks. SetProgressPerc moves the slider, and pop animations play on the
 * circles. _Start must run first because it fetches the two Animation components that PopLevel and
 * ShowLevelComplete use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProgressController_Old : MonoBehaviour
{
    [SerializeField]
    private Image[] leftRightImages;
    [SerializeField]
    private Text[] leftRightTexts;
    [SerializeField]
    private Image sliderFillImage;
    [SerializeField]
    private Slider slider;
    [SerializeField]
    private GameObject[] progressParts;
    [SerializeField]
    private Image sliderBackgroundImage;

    private Animation[] levelPopAnims;

    [SerializeField]
    private Color grayCircleGameColor;
    [SerializeField]
    private Color grayCircleAfterMenuColor;
    [SerializeField]
    private Color grayBarGameColor;
    [SerializeField]
    private Color grayBarAfterMenuColor;

    public void _Start(int currentLevel, Color color)
    {
        ToAfterMenu();
        SetProgressBarEnabled(false);
        SetProgressLevel(currentLevel, color);

        // Index 0 belongs to the left circle and index 1 to the right one, so PopLevel only
        // accepts 0 or 1.
        levelPopAnims = new Animation[2];
        levelPopAnims[0] = leftRightImages[0].gameObject.GetComponent<Animation>();
        levelPopAnims[1] = leftRightImages[1].gameObject.GetComponent<Animation>();
    }

    public void ToStart(bool animateSlider, int currentLevel, Color color)
    {
        leftRightImages[1].color = grayCircleGameColor;
        sliderBackgroundImage.color = grayBarGameColor;
        SetProgressBarEnabled(true);

        // With animateSlider the bar eases back to zero and the level labels stay as they are.
        // Otherwise the labels update and the slider jumps to 0 at once.
        if(animateSlider)
        {
            StartCoroutine(ResetSlider());
        }
        else
        {
            SetProgressLevel(currentLevel, color);
            slider.value = 0;
        }
    }

    public void ToGame()
    {
        leftRightImages[1].color = grayCircleGameColor;
        sliderBackgroundImage.color = grayBarGameColor;
        SetProgressBarEnabled(true);
    }

    public void PopLevel(int index)
    {
        levelPopAnims[index].Play("level-pop", PlayMode.StopAll);
    }


    public void ToAfterMenu()
    {
        leftRightImages[1].color = grayCircleAfterMenuColor;
        sliderBackgroundImage.color = grayBarAfterMenuColor;
    }

    public void SetProgressPerc(float perc)
    {
        // The value is truncated to a whole number. For example, maxValue 10 and perc 0.37 give 3.
        int value = (int)(slider.maxValue * perc);
        slider.value = value;
    }

    public void ShowLevelComplete(Color nextLevelColor)
    {
        // The right circle takes the next level's color before its pop animation plays.
        leftRightImages[1].color = nextLevelColor;
        Debug.Log("pop right");
        levelPopAnims[1].Play("level-pop-right", PlayMode.StopAll);
    }

    private void SetProgressBarEnabled(bool value)
    {
        leftRightImages[0].gameObject.SetActive(value);
        leftRightImages[1].gameObject.SetActive(value);
        progressParts[0].SetActive(value);
        progressParts[1].SetActive(value);
    }

    private void SetProgressLevel(int level, Color color)
    {
        leftRightTexts[0].text = string.Empty + level;
        // The right label always shows the next level, so level 4 displays 4 and 5.
        leftRightTexts[1].text = string.Empty + (level + 1);
        leftRightImages[0].color = color;
        sliderFillImage.color = color;
    }

    /// <summary>
    /// Eases the slider to zero over 0.25 s with COS easing, then sets it to exactly 0 at the end.
    /// </summary>
    IEnumerator ResetSlider()
    {
        float start = slider.value;
        float stop = 0.0f;

        float time = 0.0f;
        float dur = 0.25f;

        while (time < dur)
        {
            time += Time.deltaTime;
            float perc = Tools.Juice(time / dur, Tools.Flavor.COS);
            

            float value = Mathf.Lerp(start, stop, perc);

            slider.value = value;

            yield return new WaitForEndOfFrame();
        }

        slider.value = 0;
    }
}
