/*
 * Extends an end piece with a link back to its parent piece and a link on to a separate end piece.
 * SetParentGroup sets its layout group, piece list and that end piece in one call.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Sequence = DG.Tweening.Sequence;

namespace Games.OneStrokeProgramming
{
    public class CornerPuzzlePiece : EndPuzzlePiece
    {
        [SerializeField]
        private BasePuzzlePiece parentPuzzlePiece;
        [SerializeField]
        private EndPuzzlePiece endPuzzlePiece;

        public EndPuzzlePiece EndPuzzlePiece { get { return endPuzzlePiece; } }
        public BasePuzzlePiece ParentPuzzlePiece { get { return parentPuzzlePiece; } }

        public void SetParentGroup(HorizontalLayoutGroup group, List<BasePuzzlePiece> list, EndPuzzlePiece endPiece)
        {
            targetLayoutGroup = group;
            parentPuzzlePieceList = list;
            endPuzzlePiece = endPiece;
        }
    }
}
