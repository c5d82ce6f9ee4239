/*
 * Splits a platform into child sectors tagged "red" or "platform" and can blow them apart with
 * physics. _Start runs lazily on the first Setup, collects those children in child order and
 * stores each one's local pose in a matching PosRot array. Setup re-parents, re-enables and
 * restores every sector, then places the root at the given height with its y rotation set to
 * angle. Explode detaches each sector and launches it with an impulse and a random torque, and a
 * coroutine freezes and hides it two seconds later. The hoop methods are empty virtual hooks.
 */
using System.Collections;
using UnityEngine;

public class PlatformController_Old1 : MonoBehaviour {

	protected bool started = false;
	protected bool recycled = false;
	protected bool exploded = false;
	
	/// <summary>
	/// Impulse strength along the outward direction, and the scale of each random torque component
	/// (-3..3).
	/// </summary>
	private const float throwMagnitude = 10.0f;
	private const float torqueMagnitude = 6.0f;
	
	protected GameObject[] graySectors;
	private GameObject[] redSectors;
	
	/// <summary>
	/// Entry i holds the pose of sector i in the array of the same color.
	/// </summary>
	protected PosRot[] grayPosRot;
	protected PosRot[] redPosRot;

	public void _Recycle() {
		// Sectors are made kinematic and re-parented first, because Explode detached them and left
		// them under physics.
		if (!recycled) {
			int graySectorCount = graySectors.Length;
			for (int i = 0; i < graySectorCount; i++) {
				graySectors[i].GetComponent<Rigidbody>().useGravity = false;
				graySectors[i].GetComponent<Rigidbody>().isKinematic = true;
				graySectors[i].transform.SetParent(transform);
			}

			int redSectorCount = redSectors.Length;
			for (int i = 0; i < redSectorCount; i++) {
				redSectors[i].GetComponent<Rigidbody>().useGravity = false;
				redSectors[i].GetComponent<Rigidbody>().isKinematic = true;
				redSectors[i].transform.SetParent(transform);
			}
			
			gameObject.Recycle();
		}
		
		recycled = true;
	}

	public float GetYPos() {
		return transform.position.y;
	}

	public float GetY() {
		return transform.position.y;
	}

	//Set initial pos/rot data and count children
	public virtual void _Start() {
		int graySectorCount = 0;
		int redSectorCount = 0;
		int childCount = transform.childCount;
		
		// The first pass only counts, to size the arrays. Children with any other tag are ignored.
		for (int i = 0; i < childCount; i++) { 
			string tag = transform.GetChild(i).tag;
			if (tag == "red") redSectorCount += 1;
			else if (tag == "platform") graySectorCount += 1;
		}
		
		graySectors = new GameObject[graySectorCount];
		redSectors = new GameObject[redSectorCount];
		
		int graySectorID = 0;
		int redSectorID = 0;
		
		// The second pass fills in child order, so each PosRot index matches its sector.
		for (int i = 0; i < childCount; i++) {
			GameObject child = transform.GetChild(i).gameObject;
			string tag = child.tag;
			if (tag == "red") {
				redSectors[redSectorID] = child;
				redSectorID += 1;
			}
			else if (tag == "platform") {
				graySectors[graySectorID] = child;
				graySectorID += 1;
			}
		}

		grayPosRot = new PosRot[graySectorCount];
		redPosRot = new PosRot[redSectorCount];
		
		// Must run before any Explode, since exploded sectors leave the hierarchy. The started
		// flag keeps _Start to a single run.
		for (int i = 0; i < graySectorCount; i++) {
			grayPosRot[i] = new PosRot(graySectors[i].transform.localPosition, graySectors[i].transform.localRotation);
		}
		
		for (int i = 0; i < redSectorCount; i++) {
			redPosRot[i] = new PosRot(redSectors[i].transform.localPosition, redSectors[i].transform.localRotation);
		}

		started = true;
	}

	public virtual void _Update() {
		
	}

	//Set all to initial values or known values
	public virtual void Setup(float yPos, float angle) {
		if (!started) _Start();

		int graySectorCount = graySectors.Length;
		int redSectorCount = redSectors.Length;
		
		for (int i = 0; i < graySectorCount; i++) {
			graySectors[i].SetActive(true);
			// Re-parenting comes before restoring the local pose, because exploded sectors were
			// detached.
			graySectors[i].transform.SetParent(transform);
			graySectors[i].transform.localPosition = grayPosRot[i].pos;
			graySectors[i].transform.localRotation = grayPosRot[i].rot;
			graySectors[i].GetComponent<MeshCollider>().enabled = true;
			graySectors[i].GetComponent<Rigidbody>().useGravity = false;
			graySectors[i].GetComponent<Rigidbody>().isKinematic = true;
		}
		
		for (int i = 0; i < redSectorCount; i++) {
			redSectors[i].SetActive(true);
			redSectors[i].transform.SetParent(transform);
			redSectors[i].transform.localPosition = redPosRot[i].pos;
			redSectors[i].transform.localRotation = redPosRot[i].rot;
			redSectors[i].GetComponent<MeshCollider>().enabled = true;
			redSectors[i].GetComponent<Rigidbody>().useGravity = false;
			redSectors[i].GetComponent<Rigidbody>().isKinematic = true;
		}

		Vector3 angles = transform.localEulerAngles;
		angles.y = angle;
		transform.localEulerAngles = angles;
		
		Vector3 vpos = Vector3.zero;
		vpos.y = yPos;
		// World position, with x and z reset to 0.
		gameObject.transform.position = vpos;
		
		recycled = false;
		exploded = false;
	}

	//Start explosion (throw sectors)
	public virtual bool Explode() {
		if (exploded) return false;
		
		int graySectorCount = graySectors.Length;
		int redSectorCount = redSectors.Length;
		
		for (int i = 0; i < graySectorCount; i++) {
			ThrowSector(graySectors[i]);
		}
		
		for (int i = 0; i < redSectorCount; i++) {
			ThrowSector(redSectors[i]);
		}
		
		exploded = true;
		return true;
	}

	/// <summary>
	/// Empty hook. IsHoop reports false on this class.
	/// </summary>
	public virtual void ShrinkHoop() {
	}

	public virtual void ReviveHoop(bool fullRevive) {
	}

	public virtual bool IsHoop() {
		return false;
	}

	public virtual void DisableHoop() {
	}

	//Check if is exploded
	public virtual bool HasExploded() {
		return exploded;
	}

	//Create explosion for one sector by throwing a torque and disabling it after 2 seconds
	private void ThrowSector(GameObject sector) {
		// An inactive sector is activated and its collider enabled, so the bounds center below can
		// be read.
		bool wasActive = sector.active;
		if (!wasActive) {
			sector.SetActive(true);
			sector.GetComponent<MeshCollider>().enabled = true;
		}
		Vector3 center = sector.GetComponent<MeshCollider>().bounds.center;
		Vector3 pivot = sector.transform.position;
		Vector3 dif = center - pivot;
		
		// Pushes outward from the pivot toward the mesh center. A zero difference normalizes to
		// zero and gives no push.
		Vector3 dir = dif.normalized;
		
		sector.transform.SetParent(null); //To prevent physics from rotating platform
		
		MeshCollider selfCollider = sector.GetComponent<MeshCollider>();
		// The collider goes off so flying pieces do not collide. Gravity on and kinematic off hand
		// the sector to physics.
		selfCollider.enabled = false;
		sector.GetComponent<Rigidbody>().useGravity = true;
		sector.GetComponent<Rigidbody>().isKinematic = false;
		
		sector.GetComponent<Rigidbody>().AddForce(dir * throwMagnitude, ForceMode.Impulse);
		
		// Each component lies in [-3, 3] after scaling by torqueMagnitude.
		Vector3 randomVector = new Vector3(-0.5f + Random.value, -0.5f + Random.value, -0.5f + Random.value) * torqueMagnitude;
		
		sector.GetComponent<Rigidbody>().AddTorque(randomVector, ForceMode.Impulse);
		StartCoroutine(WaitThenStopExplosion(sector, transform));
	}
	
	private IEnumerator WaitThenStopExplosion(GameObject sector, Transform parent) {
		// After 2 s the sector is frozen and hidden. Setup reactivates it.
		yield return new WaitForSeconds(2);
		
		sector.GetComponent<Rigidbody>().useGravity = false;
		sector.GetComponent<Rigidbody>().isKinematic = true;
		
		sector.SetActive(false);
	}

}
