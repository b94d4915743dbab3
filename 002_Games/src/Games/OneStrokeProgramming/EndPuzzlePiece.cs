/*
 * Marks the end of a row of pieces in a horizontal layout group and keeps parentPuzzlePieceList in
 * step with that group's children.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Games.OneStrokeProgramming
{
    public class EndPuzzlePiece : MonoBehaviour
    {
        [SerializeField]
        protected List<BasePuzzlePiece> parentPuzzlePieceList;
        [SerializeField]
        protected HorizontalLayoutGroup targetLayoutGroup;
        [SerializeField]
        private LoopPuzzlePiece loopReference;

        public HorizontalLayoutGroup GetTargetLayoutGroup()
        {
            return targetLayoutGroup;
        }

        public int GetChildCount()
        {
            return targetLayoutGroup.transform.childCount;
        }

        public LoopPuzzlePiece LoopReference { get { return loopReference; } set { loopReference = value; } }
        public List<BasePuzzlePiece> ParentPuzzlePieceList { get { return parentPuzzlePieceList; } }

        public void RefreshPuzzleList()
        {
            // Rebuilds the list in child order and skips children without a BasePuzzlePiece. The
            // same list object is refilled, so any code holding a reference to it, such as a
            // corner piece given it by SetParentGroup, sees the change.
            parentPuzzlePieceList.Clear();
            foreach (Transform child in targetLayoutGroup.transform)
            {
                BasePuzzlePiece piece = child.GetComponent<BasePuzzlePiece>();

                if (piece != null)
                {
                    parentPuzzlePieceList.Add(piece);
                }
            }
        }
    }
}
