/*
 * Runs a two-choice question in which a cube prefab is pushed sideways and the player answers with
 * a circle or a cross button. LoadQuestion colours the cubes by level, resets both buttons and
 * builds the puzzle. OnClick settles the buttons and pushes the "Cubes" object; after one second
 * it judges the answer by whether that object's tag matches the choice.
 * CollideSEProjectionController plays a collision sound on its first trigger entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;

namespace Games.Projection
{
    public class CollideSEProjectionController : MonoBehaviour
    {
        /// <summary>
        /// A per-component flag: the sound plays on the first trigger only, then never again for
        /// this instance.
        /// </summary>
        private bool hasPlayed = false;

        private void OnTriggerEnter(Collider col)
        {
            if (!hasPlayed)
            {
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_SHOTOTSU);
                hasPlayed = true;
            }
        }
    }

    public class ProjectionController : IGameController
    {
        // ○×ボタン
        [SerializeField] private GameObject MaruBtn;
        [SerializeField] private GameObject BatsuBtn;
        /// <summary>
        /// Indexed by ChangeColor; slots 0 and 1 hold the same colour.
        /// </summary>
        private readonly Color[] cubeColors = { ColorPalatte.LightBlue, ColorPalatte.LightBlue, ColorPalatte.DarkGreen, ColorPalatte.Yellow, ColorPalatte.DarkRed };
        private Color cubeColor;
        private GameObject puzzle;
        private readonly string ease = "linear";
        private readonly string[] strings = { "WrongCube", "RightCube" };

        private void ChangeColor(int level)
        {
            // Only levels 1, 10, 30 and 50 have their own colour; any other level, such as 70,
            // falls to the last entry.
            switch (level)
            {
                case 1:
                    cubeColor = cubeColors[0];
                    break;
                
                case 10:
                    cubeColor = cubeColors[1];
                    break;
                case 30:
                    cubeColor = cubeColors[2];
                    break;
                case 50:
                    cubeColor = cubeColors[3];
                    break;
                default:
                    cubeColor = cubeColors[4];
                    break;
            }
        }

        override public void LoadQuestion(Dictionary<string, object> question)
        {
            if (puzzle != null)
            {
                Destroy(puzzle);
            }
            base.LoadQuestion(question);
            // Reads the question passed in, and runs before LoadNextCubes so that the colour is
            // ready when the cubes are built.
            ChangeColor(Convert.ToInt32(question["level"]));
            MaruBtn.SetActive(true);
            BatsuBtn.SetActive(true);
            MaruBtn.GetComponent<Button>().interactable = true;
            BatsuBtn.GetComponent<Button>().interactable = true;
            LoadNextCubes();
        }

        void LoadNextCubes()
        {
            if (puzzle != null)
            {
                Destroy(puzzle);
            }

            GameObject prefab = Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "Projection/Prefabs/" + nextQuestion["name"]) as GameObject;
            // Parented to this controller so the puzzle follows the controller's transform.
            puzzle = Instantiate(prefab, new Vector3(0f, 0.2f, 1f), Quaternion.identity);
            puzzle.transform.SetParent(transform);

            // Every object tagged Cube in the scene is recoloured, not only those under the new
            // puzzle.
            GameObject[] obj = GameObject.FindGameObjectsWithTag("Cube");

            foreach (GameObject o in obj)
            {
                o.GetComponent<MeshRenderer>().material.color = cubeColor;
            }
        }

        public void OnClick(int i)
        {
            OnClickAnswer();
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_SUBMIT);

            // For choice 0 the Maru button is hidden and Batsu stays visible but non-interactive;
            // for any other value the reverse happens.
            if (i == 0)
            {
                MaruBtn.SetActive(false);
                BatsuBtn.GetComponent<Button>().interactable = false;
            }
            else
            {
                MaruBtn.GetComponent<Button>().interactable = false;
                BatsuBtn.SetActive(false);
            }
            StartCoroutine(addVelocity(i));
        }

        IEnumerator addVelocity(int i)
        {
            // Sets the velocity of the object named "Cubes" directly to 10 units per second along
            // x, so that object needs a Rigidbody.
            GameObject.Find("Cubes").GetComponent<Rigidbody>().velocity = new Vector3(10.0f, 0, 0);
            yield return new WaitForSeconds(1);
            // After one second the tag decides the result: choice 0 is correct when the tag is
            // "WrongCube", and choice 1 when it is "RightCube".
            bool correct = GameObject.Find("Cubes").tag == strings[i];
            // The string sent is "True" for choice 1 and "False" for choice 0.
            yield return SubmitAnswer(correct, (i == 1).ToString());
        }

        void MoveHoles()
        {
            iTween.RotateTo(GameObject.Find("holes"), iTween.Hash("y", 0, "z", 0, "time", 1, "easeType", ease, "isLocal", false));
        }
    }
}
