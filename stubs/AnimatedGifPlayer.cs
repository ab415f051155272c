// Replacement for the animated GIF player: StbImageSharp decodes the frames and their delays, which
// are shown in turn on the object's renderer.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageSharp;
using UnityEngine;

namespace AnimatedGifPlayer
{
    public class AnimatedGifPlayer : MonoBehaviour
    {
        public string FilePath;
        List<(Texture2D texture, int delay)> frames;
        int shown;
        float shownAt;

        public void Init() => StartCoroutine(Decode());

        // Decodes on the next frame and, like the project's loaders, reports the content loaded.
        IEnumerator Decode()
        {
            yield return null;
            using (FileStream file = File.OpenRead(FilePath))
            {
                frames = ImageResult.AnimatedGifFramesFromStream(file, StbImageSharp.ColorComponents.RedGreenBlueAlpha)
                    .Select(f => (new Texture2D(f.Width, f.Height), f.DelayInMs)).ToList();
            }
            Show(0);
            GameObject.Find("MessageCenter").SendMessage("onLoadFinished");
        }

        void Update()
        {
            if (frames != null && Time.time - shownAt >= frames[shown].delay / 1000f) Show((shown + 1) % frames.Count);
        }

        void Show(int frame)
        {
            shown = frame;
            shownAt = Time.time;
            GetComponent<Renderer>().material.SetTexture("_MainTex", frames[frame].texture);
        }
    }
}
