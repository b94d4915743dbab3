/*
 * A move block that only adds the ability to swap the sprite that shows its direction.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Games.OneStrokeProgramming
{
    public class MovePuzzlePiece : BasePuzzlePiece
    {
        [SerializeField] private Image imageDirection;

        public void SetImageIcon(Sprite dir)
        {
            imageDirection.sprite = dir;
        }
    }
}
