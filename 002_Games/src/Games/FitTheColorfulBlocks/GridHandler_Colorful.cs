/*
 * Grid cell drop target: a permitted drop snaps the dragged block onto this cell, sets the shared
 * static flag the block handler reads, and starts the controller's CheckAnswer.
 */
namespace Games.FitTheColorfulBlocks
{
	using UnityEngine;
	using UnityEngine.EventSystems;
	
	public class GridHandler_Colorful : MonoBehaviour, IDropHandler
	{
		public static bool isAnyDropped = false;
	
		public void OnDrop(PointerEventData e)
		{
			if (!BlockMoveHandler_Colorful.CanDrag()) return;
			isAnyDropped = true;
			BlockMoveHandler_Colorful.ActiveBlock().transform.position = this.gameObject.transform.position;
			GameObject.FindGameObjectWithTag("Controller").GetComponent<FitBlocksController_Colorful>().StartCoroutine("CheckAnswer");
		}
	
		public void Reset()
		{
			isAnyDropped = false;
		}
	}
}
