using System.Collections;
using UnityEngine;

/// <summary>
/// Moves the camera between the menu view and the game view, eased over panDuration, and shakes
/// it on death. The shake is an offset on top of the pan, so the two can run together.
/// </summary>
public class CameraRig : MonoBehaviour
{
    [SerializeField] private Vector3 menuPosition;
    [SerializeField] private Vector3 gamePosition;
    [SerializeField] private float panDuration = 0.5f;
    [SerializeField] private float shakeDuration = 0.3f;
    [SerializeField] private float shakeMagnitude = 0.2f;

    private Vector3 shakeOffset;
    // A pan ends when a newer one starts.
    private int panCount;

    public void PanDown()
    {
        StartCoroutine(Pan(gamePosition));
    }

    public void PanUp()
    {
        StartCoroutine(Pan(menuPosition));
    }

    public void Shake()
    {
        StartCoroutine(_Shake());
    }

    private IEnumerator Pan(Vector3 to)
    {
        int id = ++panCount;
        Vector3 from = transform.localPosition - shakeOffset;
        float time = 0f;
        while (time < panDuration && id == panCount)
        {
            time += Time.deltaTime;
            float perc = Tools.Juice(time / panDuration, Tools.Flavor.SMOOTHER);
            transform.localPosition = Vector3.Lerp(from, to, perc) + shakeOffset;
            yield return new WaitForEndOfFrame();
        }
    }

    private IEnumerator _Shake()
    {
        float time = 0f;
        while (time < shakeDuration)
        {
            time += Time.deltaTime;
            Vector3 rest = transform.localPosition - shakeOffset;
            // The shake dies down to nothing, which puts the camera back where it rests.
            float strength = shakeMagnitude * (1f - Tools.Juice(time / shakeDuration, Tools.Flavor.SIN));
            shakeOffset = new Vector3(Random.value - 0.5f, Random.value - 0.5f, 0f) * 2f * strength;
            transform.localPosition = rest + shakeOffset;
            yield return new WaitForEndOfFrame();
        }
    }
}
