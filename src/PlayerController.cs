/*
 * Moves the player ball through an endless cycle of bounces, scripted rather than simulated. Each
 * bounce is a coroutine that lifts the ball from jumpBase to jumpApex and back. When it lands, it
 * checks for a platform underneath, reports any spot, score and platform type to the
 * GameController, and then starts the next bounce or hands over to the death sequence. Trigger
 * callbacks set the onSpot and onShooter flags while the ball is in the air, and the landing step
 * reads and clears them. _Start, or _Restart on first use, must run before any bounce so the jump
 * heights are set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    [SerializeField]
    private GameController gameController;
    [SerializeField]
    private ChallengesController challengesController;
    [SerializeField]
    private ParticleSystem[] confettiParticles;
    [SerializeField]
    private string[] flavorStrings;

    [SerializeField]
    private float jumpVelocity;
    [SerializeField]
    private float deathBounceScalar;

    [SerializeField]
    private float maxYVelBase;
    [SerializeField]
    private float maxMaxYVel;
    [SerializeField]
    private float yVelStep;
    private float maxYVel;

    [SerializeField]
    private float jumpDuration;
    [SerializeField]
    private float jumpHeight;
    /// <summary>
    /// Vertical limits of every bounce, in local space. They are fixed in _Start from the starting
    /// height, so all bounces share them.
    /// </summary>
    private float jumpBase, jumpApex;
    private bool onPlatform;
    /// <summary>
    /// Snapshots of the landed platform's features, taken in GetPlatformBelow. They are passed to
    /// GameController callbacks and cleared at the end of each Bounce.
    /// </summary>
    private bool platformHadSpot;
    private bool platformWasMoving;
    private bool platformHadShooter;
    private PlatformController currentPlatform;
    /// <summary>
    /// Unlike currentPlatform, this is never cleared, so GetLastPlatform still returns the last
    /// landing after the ball leaves it.
    /// </summary>
    private PlatformController lastPlatform;
    private bool onSpot;
    /// <summary>
    /// True when the bounce that just ended hit a spot. Bounce passes it to MovePlatforms and then
    /// resets it, so it only ever describes one landing.
    /// </summary>
    private bool hitLastSpot;
    private bool onShooter;

    [SerializeField]
    private float twirlDuration;
    [SerializeField]
    private float floatTwirlScalar;
    private Vector3 floatTwirlAxis;
    private Vector3 startPos;

    [SerializeField]
    private Animation ballAnim;
    [SerializeField]
    private Transform ballTransform;
    [SerializeField]
    private Transform visualTransform;
    [SerializeField]
    private MeshRenderer visualRenderer;
    [SerializeField]
    private Rigidbody ballBody;
    [SerializeField]
    private TrailRenderer trailRenderer;
    [SerializeField]
    private SphereCollider ballCollider, bigBallCollider;

    [SerializeField]
    private AudioSource playerSource;
    [SerializeField]
    private AudioClip bounceSound;
    [SerializeField]
    private AudioClip deathSound;
    [SerializeField]
    private AudioClip starSound;
    [SerializeField]
    private AudioClip spotSound;
    [SerializeField]
    private AudioClip shooterUpSound;

    [SerializeField]
    private GameObject[] balls;
    private int previouslySelectedBallIndex;

    /// <summary>
    /// Passed to PlaySound with each bounce sound. Within this class it is only reset to 0.
    /// </summary>
    private int upAndUpIndex;
    private bool justSwished;
    private bool started;

    private float lastJumpTime;
    

    /// <summary>
    /// Captures the rest position. For example, a start y of 1 and a jumpHeight of 3 give jumpBase
    /// 1 and jumpApex 4.
    /// </summary>
    public void _Start()
    {
        startPos = transform.localPosition;
        jumpBase = startPos.y;
        jumpApex = jumpBase + jumpHeight;

        started = true;
    }

    public void _Restart()
    {
        // Lets _Restart work before _Start has been called, so startPos and the jump limits are
        // always set.
        if (!started) _Start();

        ballAnim.Stop();

        maxYVel = maxYVelBase;

        transform.localPosition = startPos;
        transform.localRotation = Quaternion.identity;
        ballTransform.localRotation = Quaternion.identity;

        ballCollider.enabled = true;
        bigBallCollider.enabled = false;
        visualRenderer.enabled = true;
        

        justSwished = false;
        onPlatform = true;
        platformHadSpot = false;
        platformWasMoving = false;
        platformHadShooter = false;
        currentPlatform = null;
        onSpot = false;
        hitLastSpot = false;

        upAndUpIndex = 0;

        lastJumpTime = -100;
    }

    public void Pause()
    {
        gameObject.SetActive(false);
    }
    public void Resume()
    {
        gameObject.SetActive(true);
    }

    public void SetJumpDuration(float jumpDur)
    {
        jumpDuration = jumpDur;
    }

    /// <summary>
    /// Resets the ball like _Restart but at the given height, then starts a bounce with sound right
    /// away. Bounce interpolates between jumpBase and jumpApex, not from yPos.
    /// </summary>
    public void Revive(float yPos)
    {
        ballAnim.Stop();

        maxYVel = maxYVelBase;

        Vector3 revivePos = startPos;
        revivePos.y = yPos;

        transform.localPosition = revivePos;
        transform.localRotation = Quaternion.identity;

        ballCollider.enabled = true;
        bigBallCollider.enabled = false;
        visualRenderer.enabled = true;


        justSwished = false;

        lastJumpTime = -100.0f;

        StartBounce(true);
    }

    /// <summary>
    /// The ball is considered airborne from here on. The platform fields are cleared so that only
    /// the landing check at the end of Bounce can mark it as on a platform again.
    /// </summary>
    public void StartBounce(bool playSound)
    {
        RandomizeFloatTwirlDir();

        ballAnim.Play("squash", PlayMode.StopAll);

        StartCoroutine(Bounce(jumpDuration));

        if (playSound)
            gameController.PlaySound(playerSource, bounceSound, upAndUpIndex, true);

        // Only silent bounces twirl. Bounce makes a bounce silent exactly when the last landing
        // hit a spot.
        if (!playSound)
            StartCoroutine(Twirl(jumpDuration * 2.0f));

        // onShooter is set by the shooter trigger and used up here, so the flip happens on the
        // bounce that follows the shooter contact.
        if (onShooter)
            StartCoroutine(Frontflip(jumpDuration * 2.0f));

        currentPlatform = null;
        onPlatform = false;
        onShooter = false;
    }

    public void SetMaxVel(float value)
    {
        // Example: maxYVelBase 10, yVelStep 0.5 and value 4 give 12, which is then capped at
        // maxMaxYVel.
        maxYVel = maxYVelBase + value * yVelStep;
        maxYVel = Mathf.Min(maxYVel, maxMaxYVel);
    }

    public Vector3 GetPos()
    {
        return transform.position;
    }

    public Rigidbody GetBody()
    {
        return ballBody;
    }

    public int GetUpAndUpIndex()
    {
        return upAndUpIndex;
    }

    public PlatformController GetLastPlatform()
    {
        return lastPlatform;
    }

    /// <summary>
    /// Picks the first spawned platform whose position is closer than 0.66 times its scale (scale
    /// 1.5 gives 0.99). It never sets onPlatform to false itself; that happens in StartBounce and
    /// OnTriggerExit.
    /// </summary>
    private void GetPlatformBelow()
    {
        List<PlatformController> spawnedPlatforms = gameController.GetSpawnedPlatforms();
        int count = spawnedPlatforms.Count;
        currentPlatform = null;
        for (int i = 0; i < count; i++)
        {
            Vector3 pos = spawnedPlatforms[i].GetPos();
            float dist = Vector3.Distance(pos, transform.position);
            float distThresh = 0.66f * spawnedPlatforms[i].GetPlatformScale();
            if (dist < distThresh)
            {
                currentPlatform = spawnedPlatforms[i];
                lastPlatform = spawnedPlatforms[i];
                onPlatform = true;
                platformHadSpot = currentPlatform.GetSpotEnabled();
                platformWasMoving = currentPlatform.GetMovingEnabled();
                platformHadShooter = currentPlatform.GetShooterEnabled();
                break;
            }
        }
    }

    public void OnTriggerEnter(Collider other)
    {
        if (other.tag == "shooter")
        {
            // The shooter collider sits two levels below the object that holds the
            // PlatformController.
            PlatformController shootingPlatform = other.transform.parent.parent.GetComponent<PlatformController>(); //2 parents
            StartCoroutine(shootingPlatform.ShootShooter());
            gameController.PlaySound(playerSource, shooterUpSound, 0, false);
            gameController.OnShooter();

            onShooter = true;
        }
        else if (other.tag == "spot")
        {
            onSpot = true;
        }
    }

    public void OnTriggerExit(Collider other)
    {
        if (other.tag == "platform")
        {
            currentPlatform = null;
            onPlatform = false;
        }
    }

    /// <summary>
    /// Turns the new ball on before the old one off and points visualTransform at it. The stored
    /// index starts at 0, so ball 0 counts as the initial selection.
    /// </summary>
    public void SwitchBall(int index)
    {
        if (index == previouslySelectedBallIndex)
            return;

        balls[index].SetActive(true);
        balls[previouslySelectedBallIndex].SetActive(false);
        visualTransform = balls[index].transform;
        
        previouslySelectedBallIndex = index;
    }

    /// <summary>
    /// Looks for the renderer on the ball itself, then in its children, and reads the Standard
    /// shader's _Metallic and _Glossiness values.
    /// </summary>
    public void GetMaterialValuesForBall(int ballIndex, ref float metallic, ref float smoothness)
    {
        MeshRenderer mr = balls[ballIndex].GetComponent<MeshRenderer>();
        if (mr == null)
            mr = balls[ballIndex].GetComponentInChildren<MeshRenderer>();

        metallic = mr.material.GetFloat("_Metallic");
        smoothness = mr.material.GetFloat("_Glossiness");
    }

    public void Confetti()
    {
        for(int i = 0; i < confettiParticles.Length;i++)
            confettiParticles[i].Play();
    }

    /// <summary>
    /// Each phase advances once per frame. The rise and fall each take duration, so a full bounce
    /// takes twice that, which is why the platforms are moved over jumpDuration * 2.
    /// </summary>
    private IEnumerator Bounce(float duration)
    {
        float bottom = jumpBase;
        float apex = jumpApex;

        // Starts the platform movement with the platform just left and whether its spot was hit.
        // The flag is cleared right after so the coming landing can set it again.
        StartCoroutine(gameController.MovePlatforms(jumpDuration * 2.0f, currentPlatform, hitLastSpot));
        hitLastSpot = false;

        float time = 0.0f;
        while (time < duration)
        {
            time += Time.deltaTime;
            // CUBE_UP easing on the way up and CUBE_DOWN on the way down shape the arc. Only
            // localPosition.y changes.
            float perc = Tools.Juice(time / duration, Tools.Flavor.CUBE_UP);
            float lerpY = Mathf.Lerp(bottom, apex, perc);

            transform.localPosition = new Vector3(transform.localPosition.x, lerpY, transform.localPosition.z);

            yield return new WaitForEndOfFrame();
        }

        time = 0.0f;
        while (time < duration)
        {
            time += Time.deltaTime;
            float perc = Tools.Juice(time / duration, Tools.Flavor.CUBE_DOWN);
            float lerpY = Mathf.Lerp(apex, bottom, perc);

            transform.localPosition = new Vector3(transform.localPosition.x, lerpY, transform.localPosition.z);

            yield return new WaitForEndOfFrame();
        }

        // The landing check runs only after the full fall, so triggers that fired in flight have
        // already set onSpot.
        GetPlatformBelow();

        if (onSpot)
        {
            if (currentPlatform != null)
                currentPlatform.GetSpot();
            gameController.OnSpot(platformHadSpot, platformWasMoving, platformHadShooter);
            gameController.IncrementProgressionIndex();
            gameController.PlaySound(playerSource, spotSound, 0, false);
            onSpot = false;
            hitLastSpot = true;
        }
        else if (platformHadSpot) //not on spot but was expecting one, BAD!
        {
            gameController.ResetProgressionIndex();

            switch(challengesController.GetCurrentLevel())
            {
                case 24:
                case 25:
                case 27:
                case 28:
                case 1:
                case 10:
                case 15:
                case 19:
                case 37:
                case 47:
                    Die();
                    yield break;

                default:
                    break;
            }
        }
        

        bool finishedChallenge = false;
        if (currentPlatform != null)
        {
            int deltaScore = gameController.GetScoreDelta();
            // AddToScore reports whether the challenge was finished. In that case the platform's
            // score animation is skipped and no further bounce starts.
            finishedChallenge = gameController.AddToScore(deltaScore);
            if(!finishedChallenge)
            {
                string flavor = flavorStrings[Random.Range(0, flavorStrings.Length)];
                bool good = hitLastSpot;
                currentPlatform.PlayAnim(deltaScore, flavor, good);
            }
        }

        // A landing with the challenge done matches neither branch, so the ball just stops
        // bouncing.
        if (onPlatform && !finishedChallenge) //another bounce is coming
        {
            // A spot hit makes the next bounce silent, which also makes it twirl.
            StartBounce(!hitLastSpot);
            if (!onSpot)
                gameController.OnLandedOnPlatform(platformHadSpot, platformWasMoving, platformHadShooter);
        }
        else if (!onPlatform) //you done bounced off the screen!
        {
            StartCoroutine(gameController.OnPlayerDeath());
            gameController.PlaySound(playerSource, deathSound, 0, false);
        }

        platformHadSpot = false;
        platformWasMoving = false;
        platformHadShooter = false;
    }

    /// <summary>
    /// Same death sequence and sound that Bounce uses when the ball lands on no platform.
    /// </summary>
    public void Die()
    {
        StartCoroutine(gameController.OnPlayerDeath());
        gameController.PlaySound(playerSource, deathSound, 0, false);
    }

    /// <summary>
    /// Spins the ball around its up axis in a random direction. The spin is a full turn with a 10%
    /// chance, otherwise half a turn (180 degrees), eased with SIN over the duration.
    /// </summary>
    IEnumerator Twirl(float duration)
    {
        Quaternion start = ballTransform.localRotation;
        Vector3 turnDir = Random.value < 0.5f ? transform.up : -transform.up;
        float turns = Random.value < 0.1f ? 1.0f : 0.5f;
        turns *= 360.0f;

        float time = 0.0f;
        while(time < duration)
        {
            time += Time.deltaTime;
            float perc = Tools.Juice(time / duration, Tools.Flavor.SIN);
            float lerp = perc * turns;
            ballTransform.localRotation = start * Quaternion.AngleAxis(lerp, turnDir);

            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// One full turn about the forward axis, eased with SIN over the duration.
    /// </summary>
    IEnumerator Frontflip(float duration)
    {
        Quaternion start = ballTransform.localRotation;
        Vector3 turnDir = transform.forward;
        float turns = 1.0f;
        turns *= 360.0f;

        float time = 0.0f;
        while (time < duration)
        {
            time += Time.deltaTime;
            float perc = Tools.Juice(time / duration, Tools.Flavor.SIN);
            float lerp = perc * turns;
            ballTransform.localRotation = start * Quaternion.AngleAxis(lerp, turnDir);

            yield return new WaitForEndOfFrame();
        }
    }

    private void FloatTwirl()
    {
        visualTransform.localRotation = visualTransform.localRotation * Quaternion.AngleAxis(floatTwirlScalar, floatTwirlAxis);
    }

    private void RandomizeFloatTwirlDir()
    {
        // Each component falls in [-0.5, 0.5), so every bounce gets a new random spin axis for
        // FloatTwirl.
        floatTwirlAxis = new Vector3(-0.5f + Random.value, -0.5f + Random.value, -0.5f + Random.value);
    }
}
