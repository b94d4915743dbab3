/*
 * Runs a picture-completion puzzle in which one or two cells of a 2x2 or 3x3 frame are blank and
 * the player drags matching pieces from a shuffled set of candidates. The level chooses the layout
 * and the answer cells. LoadQuestion activates or hides pieces by the number in their names.
 * MondaiSelector then positions the pieces and assigns sprites from the atlas by question name and
 * number. The static fields isAnswering and DragingPiece are read by PuzzlePieceMoveHandler, which
 * changes DragingPiece during drags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;
using System;
using System.Linq;
using DG.Tweening;
using Debug = UnityEngine.Debug;

namespace Games.Puzzle
{
    public class PuzzleController : IGameController
    {
        /// <summary>
        /// Reused buffers for the one-answer and two-answer levels; nowAnswerArray points at one of
        /// them.
        /// </summary>
        private int[] nowAnswerArray1 = new int[1];
        private int[] nowAnswerArray2 = new int[2];
        public static int[] nowAnswerArray = null;
        /// <summary>
        /// Decoy piece numbers for each layout: index 0 for the 2x2 frame and index 1 for the 3x3
        /// frame.
        /// </summary>
        private int[][] wrongPieces = new int[][]
        {
            new int[] { 5, 6, 7 },
            new int[] { 10, 11, 12, 13 }
        };
        /// <summary>
        /// Local positions of the frame cells, row by row. Piece N uses entry N-1, so layout 0
        /// places Piece1–4 and layout 1 places Piece1–9.
        /// </summary>
        private Vector2[][] frameInitPos = new Vector2[][]
        {
            new Vector2[] {
                new Vector2(-75, 20),
                new Vector2(-25, 20),
                new Vector2(-75, -30),
                new Vector2(-25, -30)
                },
        
            new Vector2[] {
                new Vector2(-115, 35),
                new Vector2(-65, 35),
                new Vector2(-15, 35),
                new Vector2(-115, -15),
                new Vector2(-65, -15),
                new Vector2(-15, -15),
                new Vector2(-115, -65),
                new Vector2(-65, -65),
                new Vector2(-15, -65)
            }
        };
        /// <summary>
        /// Positions of the candidate slots. Layout 0 has 4 slots (3 decoys + 1 answer) and layout
        /// 1 has 6 (4 decoys + 2 answers).
        /// </summary>
        private Vector2[][] pieceInitPos = new Vector2[][]
        {
            new Vector2[] {
                new Vector2(75, 25),
                new Vector2(145, 25),
                new Vector2(75, -35),
                new Vector2(145, -35)
                },
        
            new Vector2[] {
                new Vector2(75, 45),
                new Vector2(145, 45),
                new Vector2(75, -15),
                new Vector2(145, -15),
                new Vector2(75, -75),
                new Vector2(145, -75)
            }
        };

        [SerializeField]private GameObject[] Pieces = new GameObject[9];
        [SerializeField]private GameObject[] RestPieces = new GameObject[6];
        [SerializeField]private GameObject gakuBig;
        [SerializeField]private GameObject gakuSmall;
        [SerializeField]private SpriteAtlas atlas;
        /// <summary>
        /// 0 for the 2x2 layout and 1 for the 3x3 layout; used as the index into the arrays above.
        /// </summary>
        private int numByLevel;

        public static bool isAnswering = false;
        private int countpoint = 0;

        override public void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);
            isAnswering = false;

            // Levels 5, 10 and 30 use the small frame with one blank; 50 and 70 use the big frame
            // with two. Any other level keeps the previous numByLevel and answer array.
            switch (Convert.ToInt32(nextQuestion["level"]))
            {
                case 5:
                case 10:
                case 30:
                    numByLevel = 0;
                    gakuBig.SetActive(false);
                    gakuSmall.SetActive(true);
                    nowAnswerArray1[0] = Convert.ToUInt16(nextQuestion["ans1"]);
                    nowAnswerArray = nowAnswerArray1;
                    break;

                case 50:
                case 70:
                    numByLevel = 1;
                    gakuBig.SetActive(true);
                    gakuSmall.SetActive(false);
                    nowAnswerArray2[0] = Convert.ToUInt16(nextQuestion["ans1"]);
                    nowAnswerArray2[1] = Convert.ToUInt16(nextQuestion["ans2"]);
                    nowAnswerArray = nowAnswerArray2;
                    break;
            }

            // Everything is activated first because FindGameObjectsWithTag returns active objects
            // only, and the filter below has to see every piece.
            foreach (GameObject p in Pieces)
            {
                p.SetActive(true);
            }
            foreach (GameObject p in RestPieces)
            {
                p.SetActive(true);
            }

            GameObject[] pieces = GameObject.FindGameObjectsWithTag("Piece");
            foreach (GameObject piece in pieces)
            {
                // A piece is kept only if the number in its name fits the layout; for example,
                // with the 2x2 frame, Piece5 (5 > 4) is hidden.
                if (int.Parse(piece.name.Replace("Piece", string.Empty)) <= frameInitPos[numByLevel].Length)
                {
                    piece.SetActive(true);
                }
                else
                {
                    piece.SetActive(false);
                }
            }

            GameObject[] restpieces = GameObject.FindGameObjectsWithTag("RestPiece");
            foreach (GameObject piece in restpieces)
            {
                // On the 2x2 layout, which has 4 slots, RestPiece5 and RestPiece6 are hidden.
                if (int.Parse(piece.name.Replace("RestPiece", string.Empty)) <= pieceInitPos[numByLevel].Length)
                {
                    piece.SetActive(true);
                }
                else
                {
                    piece.SetActive(false);
                }
            }

            MondaiSelector();
        }

        private void MondaiSelector()
        {
            // Runs after the activation pass, so only pieces in the current layout are found.
            GameObject[] pieces = GameObject.FindGameObjectsWithTag("Piece");

            foreach (GameObject piece in pieces)
            {
                piece.transform.localPosition = frameInitPos[numByLevel][int.Parse(piece.name.Replace("Piece", string.Empty)) - 1];
                string url = nextQuestion["name"] + "-" + piece.name.Replace("Piece", string.Empty);

                //>Pictureのスプライトを設定
                Image image = piece.GetComponentInChildren<Image>();
                // Cells whose number is an answer are drawn fully transparent, which leaves a gap
                // to fill; the others are fully opaque. Every cell still gets its sprite.
                if (nowAnswerArray.Contains(int.Parse(piece.name.Replace("Piece", string.Empty))))
                {
                    image.color = new Color(1, 1, 1, 0);
                }
                else
                {
                    image.color = new Color(1, 1, 1, 1);
                }
                image.sprite = atlas.GetSprite(url);
                image.sprite.name = image.sprite.name.Replace("(Clone)", string.Empty);

                //>Pieceをリセット
                piece.GetComponent<FrameHandler>().Reset();
            }

            // Decoys and answers in random order, produced by sorting on fresh GUIDs. For example,
            // layout 0 with answer 3 yields four numbers such as 7, 3, 5, 6.
            int[] array = wrongPieces[numByLevel].Concat(nowAnswerArray).OrderBy(p => Guid.NewGuid()).ToArray();

            for (int i = 0; i < array.Count(); i++)
            {
                // The i-th active RestPiece receives the i-th shuffled number, while its position
                // comes from the number in its own name, so the order of the tag search does not
                // change the layout.
                GameObject pieceObject = GameObject.FindGameObjectsWithTag("RestPiece")[i];
                pieceObject.transform.localPosition = pieceInitPos[numByLevel][int.Parse(pieceObject.name.Replace("RestPiece", string.Empty)) - 1];

                Image image = pieceObject.GetComponentInChildren<Image>();
                image.sprite = atlas.GetSprite(nextQuestion["name"] + "-" + array[i]);
                // The atlas returns a sprite named with "(Clone)". It is stripped because Reset
                // then calls PieceNameSet, which parses the number after the last hyphen of this
                // name.
                image.sprite.name = image.sprite.name.Replace("(Clone)", string.Empty);

                //>Pieceをリセット
                pieceObject.GetComponent<PuzzlePieceMoveHandler>().Reset();
            }
        }

        /// <summary>
        /// Sets isAnswering, which stops piece movement in PuzzlePieceMoveHandler, before
        /// submitting.
        /// </summary>
        IEnumerator AddPoint()
        {
            isAnswering = true;
            yield return SubmitAnswer(true);
        }

        IEnumerator DeductPoint()
        {
            isAnswering = true;
            yield return SubmitAnswer(false);
        }

        /// <summary>
        /// Number of pieces being dragged at once; a drag moves its piece only while this is at
        /// most 1.
        /// </summary>
        public static int DragingPiece = 0;
    }
}
