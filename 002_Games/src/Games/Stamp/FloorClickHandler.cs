using UnityEngine;
using UnityEngine.EventSystems;

namespace Games.Stamp {
    /// <summary>
    /// A floor tile's tap: hands the tile's position (set by StampController.CreateFloor) on to the
    /// controller that the tile belongs to.
    /// </summary>
    public class FloorClickHandler : MonoBehaviour, IPointerClickHandler
    {
        private int x, z;
        public void SetPositions(int x, int z) {
            this.x = x;
            this.z = z;
        }
        public void OnPointerClick(PointerEventData eventData) {
            GetComponentInParent<StampController>().OnClickFloor(x, z);
        }
    }
}
