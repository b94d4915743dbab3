/*
 * Spins the object around y by turnAngles degrees each second without end, since each linear
 * one-second tween restarts itself on completion; the default is 30 degrees per second.
 */
using UnityEngine;

public class WaterMazeCrystalController : MonoBehaviour
{
    public int turnAngles = 30;

    private void Start()
    {
        RotateCrystal();
    }

    private void RotateCrystal()
    {
        iTween.RotateTo(gameObject, iTween.Hash("y", transform.eulerAngles.y + turnAngles, "time", 1, "easeType", "linear", "oncomplete", "OncompleteHandler", "oncompletetarget", gameObject));
    }

    private void OncompleteHandler()
    {
        RotateCrystal();
    }
}
