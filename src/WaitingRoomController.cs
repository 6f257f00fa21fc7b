using UnityEngine;

public class WaitingRoomController : MonoBehaviour {
	// Use this for initialization
	void Start() {

	}

	// Update is called once per frame
	void Update() {

	}
	/// <summary>
	/// Quits the built player; in the editor, Application.Quit has no effect.
	/// </summary>
	public void OnClosedClicked() {
		Application.Quit();
	}

}
