using UnityEngine;

/// <summary>
/// The scan line shown while cloud recognition is looking; FARCloudRecoHandle switches it with
/// "active" and "deactive".
/// </summary>
public class FARScanLine : MonoBehaviour {

    public void active() {
        foreach (Renderer r in GetComponentsInChildren<Renderer>()) {
            r.enabled = true;
        }
    }

    public void deactive() {
        foreach (Renderer r in GetComponentsInChildren<Renderer>()) {
            r.enabled = false;
        }
    }
}
