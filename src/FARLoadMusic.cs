/*
 * Runs a small music player UI: a clip and a cover image are fetched with WWW, and each frame the
 * slider, time labels and play/pause label follow the audio source. Start needs child objects
 * named Image, CurrentTime, MaxTime and Button.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class FARLoadMusic : MonoBehaviour {
    private AudioSource audio;
    private RawImage image;
    private Slider slider;
    private bool isMusicReady;
    private Text currentTime, maxTime, pauseButtonText;

    void Start() {
        audio = GetComponentInChildren<AudioSource>();
        image = transform.FindChild("Image").GetComponent<RawImage>();
        slider = GetComponentInChildren<Slider>();
        currentTime = transform.FindChild("CurrentTime").GetComponent<Text>();
        maxTime = transform.FindChild("MaxTime").GetComponent<Text>();
        pauseButtonText = transform.FindChild("Button").GetComponentInChildren<Text>();
        isMusicReady = false;
    }

    void Update() {
        if(isMusicReady) {
            currentTime.text = formatTime(slider.value);
            if(audio.isPlaying) {
                pauseButtonText.text = "||";
            } else {
                pauseButtonText.text = ">";
            }
            // The listener is removed while the slider is set from the audio time, so this update
            // is not taken as a user seek; it is added back so that dragging seeks through
            // onSliderValueChanged.
            slider.onValueChanged.RemoveAllListeners();

            slider.value = audio.time;

            slider.onValueChanged.AddListener((float a) => {
                onSliderValueChanged();
            });
            // When playback reaches the clip's end, the player pauses and rewinds to 0.
            if(audio.time == audio.clip.length) {
                audio.Pause();
                audio.time = 0f;

            }
        }
    }
    public void loadMusic(string path) {
        StartCoroutine(downloadMusic(path));
    }
    IEnumerator downloadMusic(string path) {
        // The path is passed to WWW as given, so it must already be a URL.
        WWW www = new WWW(path);
        yield return www;
        audio.clip = www.audioClip;
        isMusicReady = true;
        maxTime.text = formatTime(audio.clip.length);
        audio.Play();
        pauseButtonText.text = "||";
        slider.maxValue = audio.clip.length;
    }
   public void loadCover(string path){
        StartCoroutine(downloadCover(path));

    }
    IEnumerator downloadCover(string path) {
        WWW www = new WWW(path);
        yield return www;       
        image.texture = www.texture;
    }

	public void pause() {
        if(audio.isPlaying) {
            audio.Pause();
        } else if(audio.clip != null) {
            audio.Play();
        }
    }
    public void onSliderValueChanged() {     
        audio.time = slider.value;
    }

    private string formatTime(float seconds) {
        int minute = (int)seconds / 60;
        // For example, 125.7 seconds truncates to 125, giving "2:05".
        int second = (int)seconds % 60;
        return minute + ":" + string.Format("{0:D2}", second);

    }
}
