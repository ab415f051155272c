using UnityEngine;
using Vuforia;

public class FARPauseVideo : MonoBehaviour {
	
	private VideoPlaybackBehaviour video;

	// Use this for initialization
	void Start () {
		video = GetComponent<VideoPlaybackBehaviour> ();
	}
	
	// Update is called once per frame
	void Update () {
		// Any touch ended by the first finger pauses the video, wherever it lands on screen.
		if (Input.touchCount > 0) {
			if (Input.GetTouch (0).phase == TouchPhase.Ended) {
				video.pause ();
			}
		}
	}
}
