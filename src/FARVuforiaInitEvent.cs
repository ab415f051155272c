/*
 * Tells the Android activity once when Vuforia finishes initialising, and forwards any
 * initialisation error by its enum name.
 */
using UnityEngine;
using System.Runtime.InteropServices;


public class FARVuforiaInitEvent : MonoBehaviour
{
    [DllImport ("__Internal")]
    private static extern void onUnityInitVuforiaDone();

    /// <summary>
    /// Set after the first notice, so Update, which polls HasInitialized every frame, sends it only
    /// once.
    /// </summary>
    private bool isSend;
    // Use this for initialization
    void Start()
    {
        // The error callback is registered here and removed in OnDestroy so it does not outlive
        // this component.
        Vuforia.VuforiaRuntime.Instance.RegisterVuforiaInitErrorCallback(OnVuforiaInitializationError);
    }

    void OnDestroy()
    {
        Vuforia.VuforiaRuntime.Instance.UnregisterVuforiaInitErrorCallback(OnVuforiaInitializationError);
    }

    // Update is called once per frame
    void Update()
    {
        if (!isSend && Vuforia.VuforiaRuntime.Instance.HasInitialized)
        {
            Debug.Log("onUnityInitVuforiaDone");
			FARMessageHandle.sendMessageToAndroid("onUnityInitVuforiaDone");
            isSend = true;
        }
    }

    public void OnVuforiaInitializationError(Vuforia.VuforiaUnity.InitError initError)
    {
        if (initError != Vuforia.VuforiaUnity.InitError.INIT_SUCCESS)
        {
			FARMessageHandle.sendMessageToAndroid("onUnityInitVuforiaError", initError.ToString());
        }
    }
}
