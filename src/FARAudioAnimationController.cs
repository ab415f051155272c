/*
 * Keeps one audio source in step with an Animator whose states have the short names A, B and C.
 * Update does nothing until loadModelFinished has set isLoaded and taken the animator and audio
 * sources from the children. In state B the clip plays once, and when it ends the animator is sent
 * on with "next" or "reset"; state A clears triggers and rearms playback, and state C silences the
 * audio. loadMusic swaps in a new clip, which downloadMusic assigns only once the model is loaded.
 */
using UnityEngine;
using System.Collections;

public class FARAudioAnimationController : MonoBehaviour {
    private int clipNameHashB = Animator.StringToHash("B");
    private int clipNameHashA = Animator.StringToHash("A");
    private int clipNameHashC = Animator.StringToHash("C");
    private bool isLoaded;
    private bool isRecording;
    private string type;
    private AudioSource audio;
    private Animator animator;
    private AudioSource[] audios;
    private bool isPlayedAudio;

    void Update() {
        if(isLoaded) {
            AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
            if(info.shortNameHash == clipNameHashA) {
                animator.ResetTrigger("next");
                animator.ResetTrigger("reset");
                isPlayedAudio = false;
            } else if(info.shortNameHash == clipNameHashB) {
                if(isRecording) {
                    return;
                }
                if(animator.IsInTransition(0)) {
                    return;
                }               
                // Playback starts only during the first half of B and only once per visit;
                // isPlayedAudio is cleared again on returning to A.
                if(!audio.isPlaying && info.normalizedTime < 0.5f && !isPlayedAudio) {
                    audio.Play();
                    isPlayedAudio = true;
                } else if(isPlayedAudio && audio.time == 0 && audio.isPlaying) {                 
                    return;
                } else if(isPlayedAudio && !audio.isPlaying) {
                    // Type "1" moves on to the next state after the audio ends; any other type,
                    // or none, goes back through "reset".
                    if("1".Equals(type)) {
                        animator.SetTrigger("next");
                    } else {
                        animator.SetTrigger("reset");
                    }
                    audio.time = 0;
                    audio.Pause();
                }
            } else if(info.shortNameHash == clipNameHashC) {
                if(audio.isPlaying) {
                    audio.time = 0;
                    audio.Pause();
                }
            }
        }
    }
    public void loadModelFinished() {
        isLoaded = true;
        // audio is the first AudioSource found under this object, the one the states drive; audios
        // holds all of them for pausing and replaying.
        animator = GetComponentInChildren<Animator>();
        audio = GetComponentInChildren<AudioSource>();
        audios = GetComponentsInChildren<AudioSource>();
    }
    public void setType(string type) {
        this.type = type;
    }
    public void loadMusic(string musicPath) {
        isRecording = false;
        isPlayedAudio = false;
        if(isLoaded) {
            animator.SetTrigger("reset");
        }
        if(isLoaded && audio.isPlaying) {
            audio.Pause();
        }
        if(isLoaded) {
            foreach(var audio in audios) {
                if(audio.playOnAwake) {
                    audio.Play();
                }
            }
        }
        // The path becomes a file URL, and the coroutine then checks once per frame until the
        // model is loaded, so music may be requested before the model exists.
        StartCoroutine(downloadMusic("file://" + musicPath));
    }
    IEnumerator downloadMusic(string path) {
        WWW www = new WWW(path);
        yield return www;
        while(true) {
            if(isLoaded) {
                audio.clip = www.audioClip;
                animator.SetTrigger("reset");
                break;
            }
            yield return new WaitForEndOfFrame();
        }
        www.Dispose();
    }
    public void startRecordAudio() {
        isRecording = true;
        // Sets isRecording, which makes Update leave state B alone, and pauses every child audio
        // source; loadModelFinished must have run first.
        animator.SetTrigger("record");
        foreach(var audio in audios) {
            audio.Pause();
        }
    }
}
