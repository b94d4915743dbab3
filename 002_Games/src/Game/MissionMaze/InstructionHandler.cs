using Const;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Game.MissionMaze
{
    /// <summary>
    /// The controller of instruction panel.
    /// </summary>
    public class InstructionHandler : MonoBehaviour
    {
        /// <summary>Contains instruction sprites.</summary>
        [SerializeField] Sprite[] instructionImages;

        /// <summary>The object displayed around the instruction on mouse over.</summary>
        [SerializeField] GameObject selectFrame;

        /// <summary>This instruction's type.</summary>
        InstructionType instruction;

        /// <summary>
        /// To get this instruction type.
        /// </summary>
        /// <returns></returns>
        public InstructionType Instruction()
        {
            return instruction;
        }

        /// <summary>
        /// To set instruction type.
        /// </summary>
        /// <param name="type">_instruction type</param>
        public void SetType(string type)
        {
            // Sprites are expected in the order right, left, forward, back. Unknown types leave
            // the image and the instruction unchanged.
            Image instructionImage = gameObject.GetComponentInChildren<Image>();

            switch (type)
            {
                case "r":
                    instruction = InstructionType.Right;
                    instructionImage.sprite = instructionImages[0];
                    break;
                case "l":
                    instruction = InstructionType.Left;
                    instructionImage.sprite = instructionImages[1];
                    break;
                case "f":
                    instruction = InstructionType.Forward;
                    instructionImage.sprite = instructionImages[2];
                    break;
                case "b":
                    instruction = InstructionType.Back;
                    instructionImage.sprite = instructionImages[3];
                    break;
            }
        }

        /// <summary>
        /// To hide the unnecessary lines.
        /// </summary>
        public void HideRightLine()
        {
            // Uses the second Image found among the children, counting only active ones, so the
            // child order decides which line is hidden.
            var instructionImages = GetComponentsInChildren<Image>();
            instructionImages[1].gameObject.SetActive(false);
        }

        /// <summary>
        /// After showing the correct answer, the selected instraction blinks.
        /// </summary>
        /// <param name="instructionNum">_instruction number</param>
        /// <returns></returns>
        public IEnumerator FlashingFrame(float instructionNum)
        {
            // 用意された命令ブロックの量によって点滅の速さは変わる
            float flashTime = 0.2f / instructionNum + 0.05f;
            // For example, 1 block gives 0.25 s, and 5 blocks give (0.04 + 0.05) * 0.7 = 0.063 s.
            // The full blink takes four times flashTime.
            if (flashTime < 3 * 0.01f) flashTime = 3 * 0.01f;
            if (instructionNum > 4f) flashTime *= 0.7f;

            for (int i = 0; i < 2; i++)
            {
                yield return new WaitForSeconds(flashTime);
                selectFrame.SetActive(true);
                yield return new WaitForSeconds(flashTime);
                selectFrame.SetActive(false);
            }
        }
    }
}
