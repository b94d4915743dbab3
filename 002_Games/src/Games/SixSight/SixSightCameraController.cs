using UnityEngine;

namespace Games.SixSight
{
    /// <summary>
    /// Moves the camera to one of the CameraPositions (a marker per position, in the enum's order),
    /// at once or over the transition time.
    /// </summary>
    public class SixSightCameraController : MonoBehaviour
    {
        [SerializeField]
        private Transform[] cameraPositions;
        [SerializeField]
        private Transform lookAtTarget;
        [SerializeField]
        private float transitionSpeed = 1f;

        public float GetTransitionSpeed()
        {
            return transitionSpeed;
        }

        /// <summary>
        /// lookAt turns the camera to the cubes; the view from above keeps its marker's rotation, as
        /// looking straight down has no up direction.
        /// </summary>
        public void SetCameraToPositionWithAnimation(CameraPositions position, bool animate, bool lookAt)
        {
            Transform marker = cameraPositions[(int)position];
            Quaternion rotation = lookAt ? Quaternion.LookRotation(lookAtTarget.position - marker.position, Vector3.up) : marker.rotation;
            if (!animate)
            {
                transform.SetPositionAndRotation(marker.position, rotation);
                return;
            }
            iTween.MoveTo(gameObject, iTween.Hash("position", marker.position, "time", transitionSpeed));
            iTween.RotateTo(gameObject, iTween.Hash("rotation", rotation.eulerAngles, "time", transitionSpeed));
        }
    }
}
