/*
 * Places the blade object, in edit mode as well as play mode, in one of two ways. It can set local
 * position and rotation directly, or rotate the object about the cut target's axes and then step
 * it back along its forward direction. Each route writes the values it used into the serialized
 * fields, which GetRotation reads back. Gizmos draw the blade's outline when the object is
 * selected.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Games.DanmenKaizen
{
    [ExecuteInEditMode]
    public class DanmenBladeController : MonoBehaviour
    {
        [SerializeField]
        private Vector3 initialPosition = Vector3.zero;
        [SerializeField]
        private Vector3 bladeRotation = Vector3.zero;
        [SerializeField]
        private Vector3 bladePosition = Vector3.zero;
        [SerializeField]
        private Transform targetToCut = null;
        [SerializeField]
        private Transform blade = null;
        [SerializeField]
        private GameObject editorBlade = null;

        private void Awake()
        {
            // Overwrites any serialized initialPosition with the local position at load.
            this.initialPosition = transform.localPosition;
        }
        public void SetBladePositionAndRotation(Vector3 pos, Vector3 rot)
        {
            this.bladePosition = pos;
            this.bladeRotation = rot;
            this.transform.localPosition = pos;
            // Quaternion.Euler applies the three angles in Unity's Z, X, Y order.
            this.transform.localRotation = Quaternion.Euler(rot.x, rot.y, rot.z);
        }
        public void SetBladeRotateAround(Vector3 rot)
        {
            this.bladeRotation = new Vector3(rot.x, rot.y, rot.z);
            this.UpdateBladeDirection();
        }
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.green;
            // Draws a flat outline 5 units long along blade.forward and 1 unit tall (0.5 up, 0.5
            // down). The blade reference must be assigned.
            Gizmos.DrawLine(blade.position, blade.position + blade.forward * 5);
            Gizmos.DrawLine(blade.position + blade.up * 0.5f, blade.position + blade.up * 0.5f + blade.forward * 5);
            Gizmos.DrawLine(blade.position + -blade.up * 0.5f, blade.position + -blade.up * 0.5f + blade.forward * 5);
            Gizmos.DrawLine(blade.position, blade.position + blade.up * 0.5f);
            Gizmos.DrawLine(blade.position, blade.position + -blade.up * 0.5f);
        }
        public Transform GetBladeTransform()
        {
            return blade;
        }
        public Vector3 GetRotation()
        {
            return bladeRotation;
        }
        public void SetBladeEditorVisible(bool enabled)
        {
            editorBlade.SetActive(enabled);
        }
        public void UpdateBladeDirection()
        {
            // StartCoroutine runs the body at once up to its yield, so the transform is already
            // updated when this returns.
            StartCoroutine(EnumUpdateBladeDirection());
        }
        private IEnumerator EnumUpdateBladeDirection()
        {
            // Resets the pose first so the rotations below do not pile onto an earlier call's.
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            // RotateAround moves position and rotation together. The three turns use the target's
            // world axes in x, y, z order, and a different order gives a different pose.
            transform.RotateAround(targetToCut.position, targetToCut.right, bladeRotation.x);
            transform.RotateAround(targetToCut.position, targetToCut.up, bladeRotation.y);
            transform.RotateAround(targetToCut.position, targetToCut.forward, bladeRotation.z);
            // Keeps only the rotation from the steps above. The local position becomes 3 units
            // against the blade's world forward vector.
            transform.localPosition = transform.forward * -3.0f;
            yield return null;
        }
        public void SetBladePositionAndDirection(Vector3 position, Vector3 direction)
        {
            bladePosition = this.transform.localPosition = position;
            this.transform.rotation = Quaternion.LookRotation(direction);
            // Stores the Euler angles of the world rotation, not angles about the target's axes.
            bladeRotation = this.transform.rotation.eulerAngles;
        }
        public void SetBladePositionBackward()
        {
            // Moves 2 units back each call, so two calls shift it 4 units.
            bladePosition = this.transform.localPosition += this.transform.forward * -2f;
        }
    }
}
