// Replacement for the video playback behaviour. The decoder is a device, so it opens the file and
// keeps the play state only.
using System.IO;
using UnityEngine;

public class VideoPlaybackBehaviour : MonoBehaviour
{
    public string m_path;
    public bool mIsInited;
    public bool mInitInProgess;
    public bool isPlaying;

    // When both flags are false and a path is set: opens the file, plays, and reports it loaded.
    void Update()
    {
        if (mIsInited || mInitInProgess || m_path == null) return;
        mInitInProgess = true;
        File.OpenRead(m_path).Dispose();
        mIsInited = true;
        mInitInProgess = false;
        isPlaying = true;
        GameObject.Find("MessageCenter").SendMessage("onLoadFinished");
    }

    public void pause() => isPlaying = !isPlaying;
}
