/*
 * Sets up one maze tile's arrow and barrier display from two letter strings and reports which of
 * its sides are blocked. SetArrowDirection and SetBarDirection each store their string and rebuild
 * at once. The arrow pass hides all four arrows, then shows those named by a, w, s and d together
 * with the circle. The barrier pass clears every barrier and block flag, then sets those named by
 * j, i, k and l. ArrowBlock reads the resulting flags by index.
 */
using UnityEngine;

namespace Games.ArrowBarrierMaze
{
    public class ArrowBarrierMazeTileController : MonoBehaviour
    {
        [SerializeField] private GameObject circle;
        [SerializeField] private GameObject[] arrowDirection;
        [SerializeField] private GameObject[] barrierDirection;
        [SerializeField] private string arrDirection;
        [SerializeField] private string barDirection;
        /// <summary>
        /// Every side counts as blocked until SetBarDirection runs GenerateBarrierForTiles, which
        /// clears the flags first.
        /// </summary>
        [SerializeField] private bool[] blockDirection = { true, true, true, true };
        
        /// <summary>
        /// Number of directions; both generators expect four entries in their arrays.
        /// </summary>
        private int arrow = 4;

        private void GenerateArrowForTiles()
        {
            for (int i = 0; i < arrow; i++)
            {
                arrowDirection[i].SetActive(false);
            }

            // Lowercasing makes uppercase letters in the level data work the same way.
            arrDirection = arrDirection.ToLower();

            // "." hides the circle, while an empty string shows no arrows and leaves the circle as
            // it was.
            if (arrDirection == ".") circle.SetActive(false);

            foreach (char result in arrDirection.ToCharArray())
            {
                // Letters map to arrow indexes a to 3, w to 1, s to 2 and d to 0; 'b' and 'g' hide
                // the circle, and any other character is ignored.
                switch (result)
                {
                    case 'a':
                        circle.SetActive(true);
                        arrowDirection[3].SetActive(true);
                        break;
                    case 'w':
                        circle.SetActive(true);
                        arrowDirection[1].SetActive(true);
                        break;
                    case 's':
                        circle.SetActive(true);
                        arrowDirection[2].SetActive(true);
                        break;
                    case 'd':
                        circle.SetActive(true);
                        arrowDirection[0].SetActive(true);
                        break;
                    case 'b':    
                    case 'g':
                        circle.SetActive(false);
                        break;
                }
            }
        }

        private void GenerateBarrierForTiles()
        {
            for (int i = 0; i < arrow; i++)
            {
                barrierDirection[i].SetActive(false);
                // Clearing the flags first means each call replaces the previous barriers instead
                // of adding to them.
                blockDirection[i] = false;
            }

            barDirection = barDirection.ToLower();

            foreach (char result in barDirection.ToCharArray())
            {
                // j, i, k and l set indexes 0, 1, 2 and 3 in both arrays; other characters are
                // ignored.
                switch (result)
                {
                    case 'j':
                        barrierDirection[0].SetActive(true);
                        blockDirection[0] = true;
                        break;
                    case 'i':
                        barrierDirection[1].SetActive(true);
                        blockDirection[1] = true;
                        break;
                    case 'k':
                        barrierDirection[2].SetActive(true);
                        blockDirection[2] = true;
                        break;
                    case 'l':
                        barrierDirection[3].SetActive(true);
                        blockDirection[3] = true;
                        break;
                }
            }
        }

        public void SetArrowDirection(string arrowDirection)
        {
            arrDirection = arrowDirection;
            GenerateArrowForTiles();
        }

        public void SetBarDirection(string barrierDirection)
        {
            barDirection = barrierDirection;
            GenerateBarrierForTiles();
        }

        /// <summary>
        /// Returns the flag for index 0 to 3 in j/i/k/l order; any other index throws
        /// IndexOutOfRangeException.
        /// </summary>
        public bool ArrowBlock(int dir)
        {
            return blockDirection[dir];
        }
    }
}
