/*
 * Handles pieces dropped onto a UI slot. OnDrop first hands the dragged piece to any registered
 * callback. Then, if the slot is free, it moves the piece under the slot. When the slot also has a
 * frame, it marks the frame taken, stores the piece type, reports it to the controller and asks it
 * to check answers.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Games.PathGameKaizen
{
  public class PathGameKaizenSlot : MonoBehaviour, IDropHandler
  {
    /// <summary>
    /// Any child makes the slot taken. Otherwise the frame's flag decides, and a slot with no frame
    /// is free.
    /// </summary>
    bool isFrameTaken
    {
      get
      {
        if (transform.childCount > 0)
          return true;
        PathGameKaizenFrame frame = GetComponent<PathGameKaizenFrame>();
        if (!frame)
          return false;
        else if (frame)
          return frame.GetIsTaken();
        return true;
      }
    }

    UnityAction<PathGameKaizenPiece> onDropDone;

    public void SetOnDropDone(UnityAction<PathGameKaizenPiece> callback)
    {
      onDropDone = callback;
    }

    public void OnDrop(PointerEventData eventData)
    {
      if (onDropDone!=null)
        {
          // The callback runs even when the slot turns out to be taken. It reads the static
          // dragged object on the drag handler.
          PathGameKaizenPiece piece = PathGameKaizenDragHandler.pieceBeingDragged.GetComponent<PathGameKaizenPiece>();
          onDropDone(piece);
        }
      if (!isFrameTaken)
      {
        PathGameKaizenController controller = GameObject.FindObjectOfType<PathGameKaizenController>();
        PathGameKaizenDragHandler.pieceBeingDragged.transform.SetParent(transform);
        PathGameKaizenPiece piece = PathGameKaizenDragHandler.pieceBeingDragged.GetComponent<PathGameKaizenPiece>();
        PathGameKaizenFrame frame = GetComponent<PathGameKaizenFrame>();
        // Without a frame, the piece is still reparented but the controller is never told.
        if (frame)
        {
          frame.SetIsTaken(true);
          frame.SetInputPiece(piece.GetPieceType());
          controller.AddPieceToFrame(frame.frameNumber, piece.GetPieceType());
          controller.CheckAnswers();
        }
      }
    }
  }
  }
