// Stand-in for ShareREC, the screen recorder: there is no screen to record, so a recording is an empty
// placeholder file in the cache folder. Plain: only what src/, player/ and the tests call.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace cn.sharerec
{
    public class ShareREC : MonoBehaviour
    {
        public delegate void OnRecorderStarted();

        public delegate void OnRecorderStopped();

        public static OnRecorderStarted OnRecorderStartedHandler;
        public static OnRecorderStopped OnRecorderStoppedHandler;
        public string CacheFolder;
        static readonly List<string> videos = new List<string>();

        // Available once a cache folder that exists is set.
        public static bool IsAvailable() => ShareRECImpl.cacheFolder != null && Directory.Exists(ShareRECImpl.cacheFolder);

        public static void StartRecorder() => OnRecorderStartedHandler?.Invoke();

        public static void StopRecorder()
        {
            string path = Path.Combine(ShareRECImpl.cacheFolder, "video" + videos.Count + ".mp4");
            File.WriteAllBytes(path, new byte[0]);
            videos.Add(path);
            OnRecorderStoppedHandler?.Invoke();
        }

        public static long[] ListLocalVideos()
        {
            var ids = new long[videos.Count];
            for (int i = 0; i < ids.Length; i++) ids[i] = i;
            return ids;
        }

        public static string GetLocalVideoPath(long id) => videos[(int)id];
    }

    public static class ShareRECImpl
    {
        internal static string cacheFolder;

        public static void SetCacheFolder(string path) => cacheFolder = path;
    }
}
