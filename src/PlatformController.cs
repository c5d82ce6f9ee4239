/*
 * Drives one ring platform. Setup places it on a radius-3 circle in the local XY plane at a given
 * angle and depth, colors it, and gives the optional star, spot and shooter pickups a random
 * offset along its width. _Start runs lazily on the first Setup and captures the pickups' prefab
 * poses, which every later Setup restores before offsetting them again. An owner must call _Update
 * each frame to cycle the shooter colors, spin the star and swing moving platforms. Fade,
 * ShootShooter, GrowStar and Revive are run as coroutines. Flags such as exploded and recycled are
 * reset on every Setup, so one instance can be set up again and again.
 */
using System.Collections;
using UnityEngine;

public class PlatformController : MonoBehaviour {

	/// <summary>
	/// Current horizontal scale of the inner platform. Setup sets it, and Revive updates it every
	/// frame while it animates.
	/// </summary>
	private float platScale;
	private GameController gameController;
	[SerializeField] private Transform platformTransform;
	[SerializeField] private Transform platformInner;
	[SerializeField] private GameObject checkerObject;
	[SerializeField] private MeshRenderer outerRenderer;
	[SerializeField] private MeshRenderer innerRenderer;
	[SerializeField] private MeshRenderer bubbleRenderer;
	[SerializeField] private ParticleSystem[] explosionParticles;
	/// <summary>
	/// Setup and Revive index this array and innerColors with the same colorIndex, so both need an
	/// entry for every index callers pass.
	/// </summary>
	[SerializeField] private Color[] outerColors;
	[SerializeField] private Color[] innerColors;
	
	[SerializeField] private GameObject starObject;
	/// <summary>
	/// Prefab pose captured once in _Start. Setup restores it before applying a new random x
	/// offset, so offsets never build up across reuses.
	/// </summary>
	private Vector3 starInitialPos;
	private Vector3 starInitialScale;

	[SerializeField] private GameObject spotObject;
	private Vector3 spotInitialPos;
	private Vector3 spotInitialScale;

	/// <summary>
	/// Moving-platform parameters. Setup randomizes them only when moving is true, and _Update
	/// reads them.
	/// </summary>
	private float startTimeOffset;
	private float startAngle;
	private float movingSpeed;
	private float movingAngleRange;

	[SerializeField] private GameObject shooterObject;
	[SerializeField] private GameObject shooterRodObject;
	[SerializeField] private GameObject shooterBubbleObject;
	[SerializeField] private float shooterChangeColorDuration;
	[SerializeField] private Color[] shooterColors;
	private int shooterColorIndex;
	private float shooterChangeColorTimer;
	private Vector3 shooterInitialPosition;

	[SerializeField] private TextMesh plusText;
	[SerializeField] private TextMesh wonderfulText;
	[SerializeField] private Color plusTextPinkColor;

	[SerializeField] private Animation bubbleAnim;
	[SerializeField] private Animation plusTextAnim;
	[SerializeField] private Animation platAnim;
	
	/// <summary>
	/// Becomes true after _Start. Setup calls _Start only while it is false.
	/// </summary>
	protected bool started = false;
	protected bool recycled = false;
	protected bool exploded = false;
	protected bool shooterEnabled = false;
	protected bool starEnabled = false;
	protected bool starCollected = false;
	protected bool spotEnabled = false;
	protected bool movingPlatform = false;

	public void _Recycle() {
		// Guards against recycling twice. Setup clears the flag.
		if (!recycled) gameObject.Recycle();
		recycled = true;
	}

	public float GetZPos() {
		return transform.position.z;
	}

	public float GetY() {
		return transform.position.y;
	}

	public float GetZRotation() {
		// Undoes the +90 added in Setup and SetPosForAngle. localEulerAngles comes back in 0..360,
		// so angle 30 returns 30, but angle 300 (stored as 390, read as 30) returns -60.
		return platformTransform.localEulerAngles.z - 90;
	}
	
	public Vector3 GetPos() {
		return transform.position;
	}

	public Vector3 GetLocalPos() {
		return transform.localPosition;
	}

	public void SetLocalPos(Vector3 localPos) {
		transform.localPosition = localPos;
	}

	public Color GetInnerColor(int colorIndex) {
		return innerColors[colorIndex];
	}
	
	public bool GetRecycled() {
		return recycled;
	}

	public bool GetSpotEnabled() {
		return spotEnabled;
	}

	public bool GetMovingEnabled() {
		return movingPlatform;
	}

	public bool GetShooterEnabled() {
		return shooterEnabled;
	}

	public Vector3 GetShooterPos() {
		return shooterObject.transform.position;
	}

	public Vector3 GetSpotPos() {
		return spotObject.transform.position;
	}

	public float GetPlatformScale() {
		return platScale;
	}
	
	//Save initial data and set vars
	public virtual void _Start(GameController gc) {
		// Read before any Setup moves these objects, so these are the prefab's own local poses.
		shooterInitialPosition = shooterObject.transform.localPosition;
		starInitialPos = starObject.transform.localPosition;
		starInitialScale = starObject.transform.localScale;
		spotInitialPos = spotObject.transform.localPosition;
		spotInitialScale = spotObject.transform.localScale;
		gameController = gc;
		started = true;
	}

	//Animate shooter colors and bubble, star rotation and moving platform
	public void _Update() {
		if (shooterEnabled) {
			// Countdown. Once it drops below zero the color advances one step, wraps to 0 past the
			// end, and the timer restarts at shooterChangeColorDuration.
			shooterChangeColorTimer -= Time.deltaTime;
			if (shooterChangeColorTimer < 0) {
				shooterColorIndex++;
				if (shooterColorIndex >= shooterColors.Length) shooterColorIndex = 0;
				shooterObject.GetComponent<MeshRenderer>().material.color = shooterColors[shooterColorIndex];
				shooterChangeColorTimer = shooterChangeColorDuration;
			}

			// PingPong(Time.time * 3, 1) rises from 0 to 1 in a third of a second and falls back,
			// so the bubble pulses between scale 1.5 and 2.5.
			float scale = 1.5f + Mathf.PingPong(Time.time * 3, 1.0f);
			shooterBubbleObject.transform.localScale = Vector3.one * scale;
		}

		if (starEnabled) {
			// Degrees per _Update call, not per second. A collected star spins four times faster.
			float starSpeed = starCollected ? 4 : 1;
			starObject.transform.Rotate(Vector3.up, starSpeed);
		}

		if (movingPlatform) {
			// Sweeps around startAngle. An eased value of 0 gives startAngle - range/2 and 1 gives
			// startAngle + range/2, so startAngle 90 with range 60 swings between 60 and 120.
			// startTimeOffset keeps platforms out of step with each other.
			float targetAngle = startAngle - movingAngleRange * 0.5f + Tools.Juice(Mathf.PingPong(Time.time * movingSpeed + startTimeOffset, 1.0f), Tools.Flavor.SMOOTHER) * movingAngleRange;
			SetPosForAngle(targetAngle);
		}
	}

	/// <summary>
	/// Keeps z and places the platform on the radius-3 circle: angle 0 gives local (3, 0) and angle
	/// 90 gives (0, 3). platformTransform is turned by angle + 90, which GetZRotation subtracts
	/// again.
	/// </summary>
	public void SetPosForAngle(float angle) {
		Vector3 pos = transform.localPosition;
		float radius = 3;
		pos.x = Mathf.Cos(angle * Mathf.Deg2Rad) * radius;
		pos.y = Mathf.Sin(angle * Mathf.Deg2Rad) * radius;
		transform.localPosition = pos;

		Vector3 rot = Vector3.zero;
		rot.z = angle + 90;
		platformTransform.localPosition = Vector3.zero;
		platformTransform.localEulerAngles = rot;
	}

	//Set all to initial values or known values, and set bools based on params
	public virtual void Setup(float zPos, float angle, float platformScale, bool shooterEnabled, bool starEnabled, bool spotEnabled, bool moving, GameController gc, int colorIndex, bool checker, bool invisible) {
		if (!started) _Start(gc);

		// Only z comes from zPos. The angle gives x and y below, the same way SetPosForAngle does.
		Vector3 pos = Vector3.zero;
		pos.z = zPos;

		Vector3 rot = Vector3.zero;
		rot.z = angle + 90;

		platformTransform.localPosition = Vector3.zero;
		platformTransform.localEulerAngles = rot;

		float radius = 3;
		pos.x = Mathf.Cos(angle * Mathf.Deg2Rad) * radius;
		pos.y = Mathf.Sin(angle * Mathf.Deg2Rad) * radius;
		gameObject.transform.localPosition = pos;

		float platHeight = 0.15f;
		
		platScale = platformScale;
		// Inner x and z take platformScale and y is fixed at 0.15. SetVerticalScale at that height
		// leaves the inner's local y at 0.
		platformInner.localScale = new Vector3(platformScale, platHeight, platformScale);
		SetVerticalScale(platHeight);
		
		plusText.gameObject.SetActive(false);
		
		recycled = false;
		exploded = false;
		innerRenderer.gameObject.SetActive(true);
		
		innerRenderer.material.color = innerColors[colorIndex];
		outerRenderer.material.color = outerColors[colorIndex];
		SetExplosionColors();

		Color transColor = innerColors[colorIndex];
		// The bubble uses the inner color at 35% alpha.
		transColor.a = 0.35f;
		bubbleRenderer.material.color = transColor;

		//Star
		starCollected = false;
		this.starEnabled = starEnabled;
		starObject.SetActive(starEnabled);
		
		if (starEnabled) {
			starObject.transform.localScale = starInitialScale;
			starObject.transform.localPosition = starInitialPos;

			Vector3 startPos = starObject.transform.localPosition;
			float starOffset = 0.35f;
			// Random x in [-0.35, 0.35] times platformScale, so with platformScale 2 the star
			// lands between -0.7 and 0.7.
			float x = (-starOffset + Random.value * starOffset * 2) * platformScale;
			startPos.x = x;
			starObject.transform.localPosition = startPos;

			// Turned back on because GrowStar disables it when the star is collected.
			starObject.GetComponent<SphereCollider>().enabled = true;
		}

		//Spot
		this.spotEnabled = spotEnabled && !checker;
		spotObject.SetActive(this.spotEnabled);

		if (this.spotEnabled) {
			spotObject.transform.localScale = spotInitialScale;
			spotObject.transform.localPosition = spotInitialPos;

			// The particles move to the spot's base pose, before the random x offset below, and
			// only when a spot is present. Otherwise they keep their previous position.
			for (int i = 0; i < explosionParticles.Length; i++)
				explosionParticles[i].gameObject.transform.localPosition = spotInitialPos;

			Vector3 startSpotPos = spotObject.transform.localPosition;
			float spotOffset = 0.3f;
			float spotX = (-spotOffset + Random.value * spotOffset * 2) * platformScale;
			startSpotPos.x = spotX;
			spotObject.transform.localPosition = startSpotPos;

			spotObject.GetComponent<SphereCollider>().enabled = true;
		}

		
		//Shooter
		this.shooterEnabled = shooterEnabled;
		// Timer and starting color are reset even when the shooter is off.
		shooterChangeColorTimer = shooterChangeColorDuration;
		shooterColorIndex = Random.Range(0, shooterColors.Length);
		shooterObject.SetActive(shooterEnabled);
		// The rod stays hidden until ShootShooter shows it.
		shooterRodObject.SetActive(false);
		
		if (shooterEnabled) {
			shooterObject.transform.localPosition = shooterInitialPosition;

			Vector3 bubbleStartPos = shooterObject.transform.localPosition;
			float bubbleOffset = 0.35f;
			float bubbleX = (-bubbleOffset + Random.value * bubbleOffset * 2) * platformScale;
			bubbleStartPos.x = bubbleX;
			shooterObject.transform.localPosition = bubbleStartPos;
			// ShootShooter disables this collider, so it must be turned back on for reuse.
			shooterObject.GetComponent<SphereCollider>().enabled = true;
		}

		movingPlatform = moving;
		// Recorded for static platforms too, so GetAngle returns the placement angle.
		startAngle = angle;

		if (movingPlatform) {
			startAngle = angle;
			startTimeOffset = Random.Range(0.0f, 100.0f);
			movingAngleRange = Random.Range(45.0f, 100.0f);
			// Wider swings move slower: range 45 gives speed 1 + (1 - 45/55) ≈ 1.18, and range 100
			// gives ≈ 0.18.
			movingSpeed = 1 + (1 - (movingAngleRange / 55));
		}

		checkerObject.SetActive(checker);

		// Hides platformTransform's object, while the root object itself stays active.
		platformTransform.gameObject.SetActive(!invisible);
	}

	public float GetAngle() {
		return startAngle;
	}

	//Start explosion
	public virtual bool Explode() {
		// Only sets the flag. It returns true on the first call after Setup and false after that,
		// so callers react once.
		if (exploded) return false;
		exploded = true;
		return true;
	}

	//Check if is exploded
	public virtual bool HasExploded() {
		return exploded;
	}

	//Move down platform
	public void MoveDown(float deltaY) {
		// Moves in world space, unlike the local placement used by Setup.
		transform.position += Vector3.down * deltaY;
	}

	//play anim for bubble and score
	public void PlayAnim(int scoreDelta, string flavorString, bool showFlavor) {
		//bubble
		if (!spotEnabled) bubbleAnim.Play();

		//now score and flavor text
		if (starEnabled || shooterEnabled) return;

		// Reached only by plain platforms, since star and shooter platforms return before any
		// flavor or score text.
		if (showFlavor) {
			wonderfulText.fontSize = 0;
			wonderfulText.text = flavorString;
			wonderfulText.fontSize = 0;
			wonderfulText.gameObject.SetActive(true);
			wonderfulText.fontSize = 0;
		} else {
			wonderfulText.fontSize = 0;
			wonderfulText.gameObject.SetActive(false);
		}

		// -1 means there is no score to show. Any other value, 0 included, shows "+value".
		if (scoreDelta != -1) {
			plusText.text = "+" + scoreDelta;
			plusText.fontSize = 0;
			plusText.gameObject.SetActive(true);
			plusTextAnim.Play();
		}
	}

	//Fade platform back
	public IEnumerator Fade() {
		// Runs in two world-space phases: 0.2 s rising 1.2 and moving 1 toward -z, then 0.5 s
		// dropping 3 and another 1 toward -z.
		Vector3 startPos = platformTransform.position;
		Vector3 stopPos = startPos + Vector3.up * 1.2f + Vector3.forward * -1;

		float dur = 0.2f;
		float time = 0;

		while (time < dur) {
			time += Time.deltaTime;
			float perc = Tools.Juice(time/dur, Tools.Flavor.SIN);
			Vector3 lerpPos = Vector3.Lerp(startPos, stopPos, perc);
			platformTransform.position = lerpPos;
			yield return new WaitForEndOfFrame();
		}

		// The second phase starts from where the first one actually ended.
		startPos = platformTransform.position;
		stopPos = startPos + Vector3.up * -3 + Vector3.forward * -1;

		dur = 0.5f;
		time = 0;

		while (time < dur) {
			time += Time.deltaTime;
			float perc = Tools.Juice(time / dur, Tools.Flavor.COS);
			Vector3 lerpPos = Vector3.Lerp(startPos, stopPos, perc);
			platformTransform.position = lerpPos;
			yield return new WaitForEndOfFrame();
		}
	}

	public IEnumerator ShootShooter() {
		// Disabled first so the shooter cannot fire again mid-shot. Setup turns it back on.
		shooterObject.GetComponent<SphereCollider>().enabled = false;

		// Started on this component, so the ball coroutine stops if this platform's object is
		// deactivated.
		StartCoroutine(gameController.ShootBalls(shooterObject.transform, this));

		for (int i = 0; i < explosionParticles.Length; i++) 
			explosionParticles[i].Play();
		
		shooterRodObject.SetActive(true);

		// The shooter rises one local unit over 0.1 s.
		Vector3 startPos = shooterObject.transform.localPosition;
		Vector3 stopPos = startPos + Vector3.up;
		
		float dur = 0.1f;
		float time = 0;
		
		while (time < dur) {
			time += Time.deltaTime;
			float perc = Tools.Juice(time/dur, Tools.Flavor.COS);
			Vector3 lerpPos = Vector3.Lerp(startPos, stopPos, perc);
			shooterObject.transform.localPosition = lerpPos;
			yield return new WaitForEndOfFrame();
		}
	}
	
	public void GetSpot() {
		// Hides the spot. Setup shows it again when a spot is enabled.
		spotObject.SetActive(false);
	}

	//Change visible y scale
	public void SetVerticalScale(float vScale) {
		Vector3 scale = platformInner.localScale;
		scale.y = vScale;
		platformInner.localScale = scale;

		//Pos default para que se escale hacia arriba
		float default_y = platformInner.gameObject.GetComponent<MeshFilter>().mesh.bounds.size.y * 0.15f;
		float target_y = platformInner.gameObject.GetComponent<MeshFilter>().mesh.bounds.size.y * vScale;
		
		Vector3 pos = platformInner.localPosition;
		pos.y = -target_y * 0.5f + default_y * 0.5f;
		platformInner.localPosition = pos;
	}

	//Grow star
	public IEnumerator GrowStar() {
		// Makes _Update spin the star four times faster.
		starCollected = true;
		starObject.GetComponent<SphereCollider>().enabled = false;

		Vector3 startPos = starObject.transform.localPosition;
		Vector3 stopPos = startPos;
		stopPos.x = 0;

		Vector3 startScale = starObject.transform.localScale;
		// A fixed target, whatever the starting scale.
		Vector3 stopScale = new Vector3(0.9f,0.56f,0.9f);
		
		float dur = 0.1f;
		float time = 0;
		
		while (time < dur) {
			time += Time.deltaTime;
			float perc = Tools.Juice(time/dur, Tools.Flavor.SMOOTH);

			Vector3 lerpPos = Vector3.Lerp(startPos, stopPos, perc);
			Vector3 lerpScale = Vector3.Lerp(startScale, stopScale, perc);
			starObject.transform.localPosition = lerpPos;
			starObject.transform.localScale = lerpScale;
			yield return new WaitForEndOfFrame();
		}
	}

	//Used to match explosion colors <-> inner colors
	private void SetExplosionColors() {
		for (int i = 0; i < explosionParticles.Length; i++) {
			// Random.Range with ints excludes 7, so each particle system gets one of innerColors
			// 0..6, chosen apart from the platform's own color.
			int colIndex = Random.Range(0, 7);
			explosionParticles[i].gameObject.GetComponent<ParticleSystemRenderer>().material.color = innerColors[colIndex];
		}
	}

	//Revive platform by making it full and sizing it back to the desired size (lerp)
	public IEnumerator Revive(int colorIndex, float toScale) {
		innerRenderer.material.color = innerColors[colorIndex];
		outerRenderer.material.color = outerColors[colorIndex];
		Color transColor = innerColors[colorIndex];
		transColor.a = 0.35f;
		bubbleRenderer.material.color = transColor;

		// x and z move toward toScale, while y is held at the current height each frame.
		Vector3 startScale = platformInner.localScale;
		Vector3 stopScale = Vector3.one * toScale;

		float dur = 0.2f;
		float time = 0;

		while (time < dur) {
			time += Time.deltaTime;
			float perc = Tools.Juice(time/dur, Tools.Flavor.SIN);

			Vector3 lerpScale = Vector3.Lerp(startScale, stopScale, perc);
			lerpScale.y = platformInner.localScale.y;

			// Keeps GetPlatformScale in step with the visible width during the animation.
			platScale = lerpScale.x;
			platformInner.localScale = lerpScale;
			yield return new WaitForEndOfFrame();
		}
	}

	public void MakeStatic() {
		// Stops the swing with the platform at its last angle. GetAngle still returns the start
		// angle.
		movingPlatform = false;
	}

	private void RotateText() {
		// Only while the plus text is visible, it is kept aligned to the world axes.
		if (plusText.gameObject.active) {
			plusText.transform.rotation = Quaternion.identity;
		}
	}
}
