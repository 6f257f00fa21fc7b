/*
 * Spins its object steadily about the Z axis on every physics step.
 */
using UnityEngine;

public class WaitingRotater : MonoBehaviour {
	private float rotateSpeed = -0.4f;
	void Start() {
	}

	void FixedUpdate() {
		transform.Rotate(Vector3.forward * rotateSpeed);
	}
}
