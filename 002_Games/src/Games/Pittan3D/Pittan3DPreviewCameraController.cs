using UnityEngine;

namespace Games.Pittan3D
{
    /// <summary>
    /// Orbits the camera around lookAtTarget about the world up axis, and can restore the pose
    /// stored in Awake.
    /// </summary>
    public class Pittan3DPreviewCameraController : MonoBehaviour
    {
        [SerializeField]
        private Transform lookAtTarget;        
        [SerializeField]
        private float rotation;
        private Vector3 originalPosition;
        private Quaternion originalRotation;
        protected void Awake() {            
            // Store original position and rotation
            originalPosition = transform.position;
            originalRotation = transform.localRotation;
        }
        /// <summary>
        /// Angles are absolute: the rotation is cleared first, then the camera turns by newRotation
        /// in degrees from its original position.
        /// </summary>
        public void RotateAround(float newRotation) {
            if(rotation == newRotation) {
                // Do nothing, same angle
                return;
			}			
            transform.rotation = Quaternion.identity;            
            rotation = newRotation;
            transform.position = originalPosition;
            transform.RotateAround(lookAtTarget.position, Vector3.up, rotation);
            transform.LookAt(lookAtTarget);
        }
        /// <summary>
        /// Adds deltaTime degrees per call, so the caller sets the speed by scaling that value.
        /// </summary>
        public void RotateAroundUpdate(float deltaTime) {
            transform.RotateAround(lookAtTarget.position, Vector3.up, deltaTime);
            transform.LookAt(lookAtTarget);
        }
        public void ResetRotation() {
            transform.position = originalPosition;
            transform.rotation = originalRotation;
            rotation = 0;
        }
        public float GetRotation() {
            return rotation;
        }
    }
}
