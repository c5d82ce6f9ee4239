using UnityEngine;

/// <summary>
/// The spinner shown while the store works. MenuController shows and hides it and drives _Update
/// while loading; each turn eases in and out over turnDuration.
/// </summary>
public class LoadingIcon : MonoBehaviour
{
    [SerializeField] private float turnDuration = 1f;
    private float showTime;

    public void Show()
    {
        showTime = Time.time;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void _Update()
    {
        // Only the fraction of a turn matters: whole turns leave the icon where it was.
        float turn = (Time.time - showTime) / turnDuration % 1f;
        transform.localEulerAngles = new Vector3(0f, 0f, -360f * Tools.Juice(turn, Tools.Flavor.SMOOTHER));
    }
}
