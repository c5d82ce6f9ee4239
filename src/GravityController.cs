/*
 * An empty Unity component; attached to a GameObject it adds no behaviour.
 */
using UnityEngine;

public class GravityController : MonoBehaviour {

}
