/*
 * Pairs a local position with a rotation so sector poses can be restored.
 */
using UnityEngine;

public struct PosRot {

	public Vector3 pos;
	public Quaternion rot;

	public PosRot(Vector3 pos, Quaternion rot) {
		this.pos = pos;
		this.rot = rot;
	}
}
