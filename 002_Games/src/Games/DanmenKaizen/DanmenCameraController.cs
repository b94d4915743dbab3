/*
 * Saves the camera rig's starting pose on Awake and can restore it. It tweens the rig to a
 * configured pose with iTween, and while the test flag is set it keeps the rig facing a target.
 */
using DG.Tweening;
using UnityEngine;

namespace Games.DanmenKaizen
{
    public class DanmenCameraController : MonoBehaviour
    {
        [SerializeField]
        private Camera camera = null;
        public bool test;
        [SerializeField]
        private Transform lookAtTarget = null;
        Vector3 originalPosition;
        Vector3 originalRotation;
        [SerializeField]
        private Vector3 gotoPosition;
        [SerializeField]
        private Vector3 gotoRotation;

        public Camera GetCamera() { return camera; }
        private void Awake()
        {
            originalPosition = transform.position;
            // Position is saved in world space and rotation in local space, and
            // ResetCameraPosition writes each back in the same space.
            originalRotation = transform.localRotation.eulerAngles;
        }
        public void ResetCameraPosition()
        {
            transform.position = originalPosition;
            transform.localRotation = Quaternion.Euler(originalRotation.x, originalRotation.y, originalRotation.z);
        }
        public void PlaySolvedAnimation(float duration)
        {
            // Position is tweened in local space and rotation without islocal. Both use the same
            // duration and easing, so they end together.
            iTween.MoveTo(this.gameObject, iTween.Hash("position", gotoPosition, "islocal", true, "time", duration, "easeType", iTween.EaseType.easeInOutQuad));
            iTween.RotateTo(this.gameObject, iTween.Hash("rotation", gotoRotation, "time", duration, "easeType", iTween.EaseType.easeInOutQuad));
        }
        private void Update()
        {
            // While test is true, LookAt resets the rotation every frame and overrides any running
            // rotation tween.
            if (test)
            {
                transform.LookAt(lookAtTarget, Vector3.up);
            }
        }
    }
}
