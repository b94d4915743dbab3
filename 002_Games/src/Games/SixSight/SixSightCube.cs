/*
 * Cube piece that swaps its material's texture by level, reports its local position as integers,
 * and can be reset or reactivated, naming itself after its truncated position.
 */
using UnityEngine;

namespace Games.SixSight
{
    public class SixSightCube : MonoBehaviour
    {
        [SerializeField]
        private Material material;

        [SerializeField]
        private Texture[] levelTextures;

        public SixSightCube()
        {
            
        }

        /// <summary>
        /// レベルごとの色の更新
        /// </summary>
        public void UpdateCubeColor(int level)
        {
            // Writes to the serialized material itself, so every renderer sharing that material
            // changes too; level must be a valid index into levelTextures.
            material.mainTexture = levelTextures[level];
        }

        public int[] ToIntArray()
        {
            // The int cast truncates toward zero, so 1.9 becomes 1 and -0.5 becomes 0.
            return new int[] { (int)transform.localPosition.x, (int)transform.localPosition.y, (int)transform.localPosition.z };
        }

        public void Reset()
        {
            gameObject.transform.gameObject.SetActive(false);
            gameObject.transform.localPosition = Vector3.zero;
            gameObject.transform.localRotation = Quaternion.identity;
            // The position was just zeroed, so this name is always "(0,0,0)".
            gameObject.transform.name = $"({(int)transform.localPosition.x},{(int)transform.localPosition.y},{(int)transform.localPosition.z})";
        }

        public void UpdateCube()
        {
            gameObject.transform.gameObject.SetActive(true);
            gameObject.transform.localRotation = Quaternion.identity;
            gameObject.transform.name = $"({(int)transform.localPosition.x},{(int)transform.localPosition.y},{(int)transform.localPosition.z})";
        }
    }
}
