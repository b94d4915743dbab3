/*
 * Runs a viewpoint puzzle round. A question model carries a marker child naming a viewing side; an
 * eye is placed on that side, and three cube choices go under the answer buttons with the correct
 * one in a random slot. A fourth, colored copy of the correct answer is parented under the object
 * named after the correct slot and kept hidden. On a tap, ShowAns turns the model toward that
 * view, removes the eye and swaps in the colored copy, and then the choice is submitted.
 * LoadQuestion destroys the previous round's objects before building the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class SixSightController : IGameController 
{
    [SerializeField]
    private GameAnsBtnManager gameAnsBtnManager;

    [SerializeField]
    private GameObject eye;

    private GameObject questionObj;         // 問題用のオブジェクト
    private GameObject eyeObj;
    private GameObject answerCube;
    private GameObject sight;
    private GameObject cameraObj;

    private Color[] negColors = { ColorPalatte.LightBlue, ColorPalatte.DarkBlue, ColorPalatte.DarkGreen, ColorPalatte.Brown, ColorPalatte.Turquoise, ColorPalatte.Purple };
    private Color[] posColors = { ColorPalatte.DarkRed, ColorPalatte.LightRed, ColorPalatte.LightGreen, ColorPalatte.Orange, ColorPalatte.Pink, ColorPalatte.Yellow };

    private int selectedNum;                // 回答されたキューブ番号
    private int ansNum;                     // 正解のキューブ番号

    /// <summary>
    /// Viewing side set in CreateQuestionObj (1 back, 2 right, 3 left, 4 front, 5 up, 6 down);
    /// ShowAns chooses its rotation from it.
    /// </summary>
    private int count;

    /// <summary>
    /// Slots 0 to 2 are the button choices; slot 3 is the colored copy of the correct answer, shown
    /// at reveal.
    /// </summary>
    private GameObject[] choiceCubes = new GameObject[4];
    private string[] answerNames;
    private bool[] answer = new bool[3];

    public override void LoadQuestion(Dictionary<string, object> question)
    {
        // Clears the previous round's objects before new ones are created.
        DestroyObject();
        base.LoadQuestion(question);

        // 問題オブジェクトの作成
        CreateQuestionObj();

        // 答えオブジェクトの作成
        CreateAnswerObj();

        // 回答ボタンスクリプトに正解番号を渡す
        gameAnsBtnManager.SetAnswerNum(ansNum);
    }

    private void CreateQuestionObj()
    {
        // The Sight-* checks below run in order, so if a model had several markers, the last one
        // found would set the position, eye and count.
        var question = Resources.Load("SixSight/" + nextQuestion["name"]) as GameObject;
        questionObj = Instantiate(question, new Vector3(1.5f, -3.35f, 1.8f), Quaternion.Euler(0, 85f, 0));
        questionObj.transform.localScale = new Vector3(0.55f, 0.55f, 0.55f);

        //見る方向の調整
        if (questionObj.transform.Find("Sight-back") != null)
        {
            // Each side moves the model to its own spot and places the eye there; ShowAns later
            // moves the model back to (1.5, -3.35, 1.8).
            questionObj.transform.localPosition = new Vector3(1.27f, -3.35f, 1.8f);

            sight = questionObj.transform.Find("Sight-back").gameObject;
            count = 1;
            eyeObj = Instantiate(eye, new Vector3(2.6f, -3.36f, 1.8f), Quaternion.Euler(0, -95, 0));
        }
        if (questionObj.transform.Find("Sight-right") != null)
        {
            questionObj.transform.localPosition = new Vector3(1.5f, -3.35f, 2.3f);

            sight = questionObj.transform.Find("Sight-right").gameObject;
            count = 2;
            eyeObj = Instantiate(eye, new Vector3(1.56f, -3.28f, 0.6f), Quaternion.Euler(0, -9f, 0));
        }
        if (questionObj.transform.Find("Sight-left") != null)
        {
            questionObj.transform.localPosition = new Vector3(1.5f, -3.35f, 1.48f);

            sight = questionObj.transform.Find("Sight-left").gameObject;
            count = 3;
            eyeObj = Instantiate(eye, new Vector3(1.4f, -3.3f, 3), Quaternion.Euler(0, 175, 0));
        }
        if (questionObj.transform.Find("Sight-front") != null)
        {
            questionObj.transform.localPosition = new Vector3(2.2f, -3.35f, 1.8f);

            sight = questionObj.transform.Find("Sight-front").gameObject;
            count = 4;
            eyeObj = Instantiate(eye, new Vector3(0.5f, -3.3f, 1.6f), Quaternion.Euler(0, 87f, 0));
        }
        if (questionObj.transform.Find("Sight-up") != null)
        {
            questionObj.transform.localPosition = new Vector3(1.5f, -3.84f, 1.8f);

            sight = questionObj.transform.Find("Sight-up").gameObject;
            count = 5;
            eyeObj = Instantiate(eye, new Vector3(1.47f, -2.2f, 1.8f), Quaternion.Euler(90f, 85f, 0));
        }
        if (questionObj.transform.Find("Sight-down") != null)
        {
            questionObj.transform.localPosition = new Vector3(1.5f, -2.6f, 1.8f);

            sight = questionObj.transform.Find("Sight-down").gameObject;
            count = 6;
            eyeObj = Instantiate(eye, new Vector3(1.46f, -4.54f, 1.8f), Quaternion.Euler(-90, 85, 0));
        }
        // The marker only identifies the side and is removed once it has been read.
        Destroy(sight);

        // Parented so the eye moves and turns with the model and is destroyed along with it.
        eyeObj.transform.parent = questionObj.transform;

        cameraObj = eyeObj.transform.Find("camera").gameObject;
        cameraObj.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
    }
    

    /// <summary>
    /// Exactly one slot gets "-true"; the other two get "-1" and "-2". rnd is true one time in
    /// three: when true, the first wrong slot gets "-1", otherwise "-2". For example, num 2 with
    /// rnd false gives slot 0 "-2", slot 1 "-1" and slot 2 "-true".
    /// </summary>
    private void CreateAnswerObj()
    {
        // 配置オブジェクト作成

        //正解オブジェクトをランダムで配置
        var num = UnityEngine.Random.Range(0, 3);
        for (int i = 0; i < 3; i++)
        {
            if(num == i)
            {
                answer[i] = true;
            }
            else
            {
                answer[i] = false;
            }
        }
        Debug.Log(answer[0].ToString() + answer[1].ToString() + answer[2].ToString());

        //不正解オブジェクトの並び順のランダム化
        var rnd = UnityEngine.Random.Range(0, 3) == 0;

        // Counts the wrong slots filled so far, which tells the first wrong slot from the second.
        var index = 0;
        answerCube = Resources.Load("SixSight/choices/" + nextQuestion["name"] + "-color") as GameObject;
        answerNames = new string[3];
        for (int i = 0; i < 3; i++)
        {
            if (!answer[i])
            {
                if (rnd)
                {
                    if (index == 0)
                    {
                        choiceCubes[i] = Resources.Load("SixSight/choices/" + nextQuestion["name"] + "-1") as GameObject;
                        answerNames[i] = nextQuestion["name"] + "-1";
                    }
                    else
                    {
                        choiceCubes[i] = Resources.Load("SixSight/choices/" + nextQuestion["name"] + "-2") as GameObject;
                        answerNames[i] = nextQuestion["name"] + "-2";
                    }
                    index++;
                }
                else
                {
                    if (index == 0)
                    {
                        choiceCubes[i] = Resources.Load("SixSight/choices/" + nextQuestion["name"] + "-2") as GameObject;
                        answerNames[i] = nextQuestion["name"] + "-2";
                    }
                    else
                    {
                        choiceCubes[i] = Resources.Load("SixSight/choices/" + nextQuestion["name"] + "-1") as GameObject;
                        answerNames[i] = nextQuestion["name"] + "-1";
                    }
                    index++;
                }
            }
            else
            {
                choiceCubes[i] = Resources.Load("SixSight/choices/" + nextQuestion["name"] + "-true") as GameObject;
                answerNames[i] = nextQuestion["name"] + "-true";
                ansNum = i;
            }
        }

        //表示位置の調整
        choiceCubes[0] = Instantiate(choiceCubes[0],new Vector3(70,230,-10),Quaternion.Euler(1.5f,180f,0));
        choiceCubes[1] = Instantiate(choiceCubes[1],new Vector3(70, 230, -10),Quaternion.Euler(1.5f,180f,0));
        choiceCubes[2] = Instantiate(choiceCubes[2],new Vector3(70, 230, -10),Quaternion.Euler(1.5f,180f,0));
        // The colored copy is built from answerCube, not from the loaded choices.
        choiceCubes[3] = Instantiate(answerCube,new Vector3(70,230,-10),Quaternion.Euler(1.5f,180f,0));

        // Scales each instance to 5 times the prefab's own scale.
        choiceCubes[0].transform.localScale = new Vector3(choiceCubes[0].transform.localScale.x * 5, choiceCubes[0].transform.localScale.y * 5, choiceCubes[0].transform.localScale.z * 5);
        choiceCubes[1].transform.localScale = new Vector3(choiceCubes[1].transform.localScale.x * 5, choiceCubes[1].transform.localScale.y * 5, choiceCubes[1].transform.localScale.z * 5);
        choiceCubes[2].transform.localScale = new Vector3(choiceCubes[2].transform.localScale.x * 5, choiceCubes[2].transform.localScale.y * 5, choiceCubes[2].transform.localScale.z * 5);
        choiceCubes[3].transform.localScale = new Vector3(choiceCubes[3].transform.localScale.x * 5, choiceCubes[3].transform.localScale.y * 5, choiceCubes[3].transform.localScale.z * 5);

        // With worldPositionStays false, the spawn position, rotation and scale become relative to
        // each button.
        choiceCubes[0].transform.SetParent(gameAnsBtnManager.ansBtns[0].transform, false);
        choiceCubes[1].transform.SetParent(gameAnsBtnManager.ansBtns[1].transform, false);
        choiceCubes[2].transform.SetParent(gameAnsBtnManager.ansBtns[2].transform, false);
        // Finds a scene object whose name is the correct slot number as text, e.g. "1"; the copy
        // stays hidden until ShowAns.
        choiceCubes[3].transform.SetParent(GameObject.Find(ansNum.ToString()).transform, false);
        choiceCubes[3].SetActive(false);
    }
    
    /// <summary>
    /// Taps are ignored while answering is true.
    /// </summary>
    public void OnClickAnswerBtn(int answer)
    {
        if (!answering)
        {
            OnClickAnswer();
            selectedNum = answer;

            //ボタンの更新
            gameAnsBtnManager.SelectBtn(selectedNum);

            StartCoroutine(SubmitAns());
        }
    }

    /// <summary>
    /// ShowAns finishes before the result is sent. Correctness is slot equality, and the submitted
    /// name is the tapped slot's asset name.
    /// </summary>
    public IEnumerator SubmitAns()
    {
        yield return ShowAns();
        yield return SubmitAnswer(selectedNum == ansNum, answerNames[selectedNum]);
    }

    /// <summary>
    /// Adds per-side offsets to the model's current Euler angles, while the move back to the base
    /// spot runs at the same time.
    /// </summary>
    public IEnumerator ShowAns()
    {
        // 回転と移動
        float y = questionObj.transform.eulerAngles.y;
        float x = questionObj.transform.eulerAngles.x;
        float z = questionObj.transform.eulerAngles.z;
        // Tween duration. The waits below total 1.3 seconds, so this coroutine ends while the 1.8
        // second tweens are still running.
        float wait = 1.8f;

        switch (count)
        {
            case 1:
                iTween.RotateTo(questionObj, iTween.Hash("x", x - 45.53f, "y", y + 137.34f, "time", wait));//back
                break;
            case 2:
                iTween.RotateTo(questionObj, iTween.Hash("y", y + 47.4f, "z", z + 47.14f, "time", wait));//right
                break;
            case 3:
                iTween.RotateTo(questionObj, iTween.Hash("y", y - 133.31f, "z", z - 47.3f, "time", wait));//left
                break;
            case 4:
                iTween.RotateTo(questionObj, iTween.Hash("y", y - 42.84f, "x", x + 46.08f, "time", wait));//front
                break;
            case 5:
                iTween.RotateTo(questionObj, iTween.Hash("y", y - 42.84f, "x", x - 42.6f, "time", wait));//up
                break;
            case 6:
                iTween.RotateTo(questionObj, iTween.Hash("y", y - 42.84f, "x", x + 135.7f, "time", wait));//down
                break;
        }

        iTween.MoveTo(questionObj, iTween.Hash("x", 1.5f, "y", -3.35f, "z", 1.8f, "time", wait));

        yield return new WaitForSeconds(0.8f);

        // The eye is removed 0.8 seconds into the turn.
        Destroy(eyeObj);

        yield return new WaitForSeconds(0.2f);

        //オブジェクトの切り替え
        choiceCubes[ansNum].SetActive(false);
        // Hides the correct slot's choice and shows the colored copy under the object named after
        // that slot.
        choiceCubes[3].SetActive(true);

        yield return new WaitForSeconds(0.3f);
    }

    /// <summary>
    /// Destroying questionObj also removes the eye parented to it; the fields are then nulled so
    /// none of them refers to a destroyed object.
    /// </summary>
    private void DestroyObject()
    {
        Destroy(choiceCubes[0]);
        Destroy(choiceCubes[1]);
        Destroy(choiceCubes[2]);
        Destroy(choiceCubes[3]);
        Destroy(questionObj);

        choiceCubes[0] = null;
        choiceCubes[1] = null;
        choiceCubes[2] = null;
        choiceCubes[3] = null;
        questionObj = null;
        eyeObj = null;
        answerCube = null;
        sight = null;
        cameraObj = null;
    }

    /// <summary>
    /// Same teardown, but it waits a frame before clearing the fields and then asks Unity to unload
    /// assets that are no longer referenced.
    /// </summary>
    private IEnumerator DestroyAndUnload()
    {
        Destroy(choiceCubes[0]);
        Destroy(choiceCubes[1]);
        Destroy(choiceCubes[2]);
        Destroy(choiceCubes[3]);
        Destroy(questionObj);
        yield return 0;

        choiceCubes[0] = null;
        choiceCubes[1] = null;
        choiceCubes[2] = null;
        choiceCubes[3] = null;
        questionObj = null;
        eyeObj = null;
        answerCube = null;
        sight = null;
        cameraObj = null;

        Resources.UnloadUnusedAssets();
    }
}
