/*
 * Runs a round where the player compares two counts. Each question instantiates a melon group and
 * a watermelon group from prefabs named by the question and gives their children a pair of
 * sprites. On the first question the groups are placed on the table; on later questions they drop
 * in from above. The player answers equal or not equal. Check counts tagged objects to grade the
 * answer, slides replacement watermelons into place, drops both groups off screen and submits. The
 * answered groups are kept in pOut and qOut until the next LoadQuestion destroys them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace Games.ArrangeWatermelon
{
public class ArrangeWatermelonController : IGameController
{   
    [SerializeField]
    GameObject equalButton;
    [SerializeField]
    GameObject notequalButton;
    [SerializeField]
    Sprite[] normalIcons;
    /// <summary>
    /// Used on every tenth answer; entries 0 and 1 form one left/right pair and entries 2 and 3
    /// another, and specialBalloon alternates between the two pairs.
    /// </summary>
    [SerializeField]
    Sprite[] specialIcons;

    GameObject p;
    GameObject q;
    GameObject pOut;
    GameObject qOut;
    /// <summary>
    /// Set from the question level by ChangeScale and used to shrink the instantiated groups; it
    /// keeps its old value for any level ChangeScale does not list.
    /// </summary>
    int scale;
    int answerCount;

    /// <summary>
    /// Holds the even indexes into normalIcons that are not yet used in the current cycle.
    /// SetImages removes one per question and calls SetIndexes to refill the list when it is empty,
    /// so every pair appears once before any pair repeats.
    /// </summary>
    List<int> freeIndexes = new List<int>();
    bool specialBalloon = true;

    /// <summary>
    /// Fills the sprite-pair pool only on the first question, then sets the scale from the level,
    /// destroys the previous round's groups and builds the new ones.
    /// </summary>
    public override void LoadQuestion(Dictionary<string,object> question)
    {
        base.LoadQuestion(question);
        if(isFirstQuestion)
        {
            SetIndexes();
        }
        ChangeScale(System.Convert.ToInt32(question["level"]));
        DestroyAll();
        MelonSelector();
    }

    /// <summary>
    /// Levels 10 and 30 give 1, 50 gives 2 and 70 gives 3; any other level leaves scale unchanged.
    /// </summary>
    void ChangeScale(int level)
    {
        switch (level)
        {
            case 10:
            case 30:
                scale = 1;
                break;
            case 50:
                scale = 2;
                break;
            case 70:
                scale = 3;
                break;
        }
    }

    void MelonSelector()
    {
        // The two prefab paths use the question's name and differ only in the melon/wmelon folder
        // and suffix.
        var p_imagePath = Const.DirPath.GAMEASSETS_DIR_PATH + "ArrangeWatermelon" + "/" + "melon" + "/" + nextQuestion["name"] + "_" + "melon";  
        var q_imagePath = Const.DirPath.GAMEASSETS_DIR_PATH + "ArrangeWatermelon" + "/" + "wmelon" + "/" + nextQuestion["name"] + "_" + "wmelon";
       
        var p_icon = Resources.Load(p_imagePath) as GameObject;  
        var q_icon = Resources.Load(q_imagePath) as GameObject;

        p = Instantiate(p_icon, new Vector3(-4.0f, 6.5f, 0), Quaternion.identity);  
        q = Instantiate(q_icon, new Vector3(2.0f, 6.5f, 0), Quaternion.identity);

        // The size factor is 0.8 - (scale + 1) * 0.1, so scale 1, 2 and 3 shrink the prefab to
        // 0.6, 0.5 and 0.4 of its size.
        p.transform.localScale = p.transform.localScale * (0.8f - (scale + 1) * 0.1f);
        q.transform.localScale = q.transform.localScale * (0.8f - (scale + 1) * 0.1f);

        // Replacement watermelons start hidden; Check shows them only after the answer is given.
        GameObject[] toAppearWmelons = GameObject.FindGameObjectsWithTag("wmelontoappear");
        for(int i = 0; i < toAppearWmelons.Length; i++)
        {
            toAppearWmelons[i].GetComponent<SpriteRenderer>().enabled = false;
        }
        SetImages(p, q);

        p.transform.parent = this.transform;
        q.transform.parent = this.transform;

        // the first question, the objects already on the table
        if(isFirstQuestion)
        {
            // This height is 8 units below the spawn height of 6.5, the same distance DropTop
            // moves each child, so both paths leave the items at the same height.
            p.transform.position = new Vector3(-3.5f, -1.5f, 0);
            q.transform.position = new Vector3(1.5f, -1.5f, 0);
        }
        //otherwise the objects drop in
        else
        {
            StartCoroutine(DropItemsTop(p));
            StartCoroutine(DropItemsTop(q));
        }

        // The buttons wait for the larger group: with 10 children the delay is 0.6 + 10 * 0.05 =
        // 1.1 seconds, which covers the staggered drops.
        StartCoroutine(EnableButtons(Mathf.Max(p.transform.childCount, q.transform.childCount)));   
    }

    void SetImages(GameObject leftItems, GameObject rightItems)
    {
        Sprite lsprite, rsprite;
        
        // On answer counts 10, 20 and so on, a special pair is shown instead, alternating between
        // the two special pairs; the first question never gets one because answerCount starts at
        // 0.
        if(answerCount > 0 && answerCount % 10 == 0)
        {
            lsprite = specialBalloon ? specialIcons[0] : specialIcons[2];
            rsprite = specialBalloon ? specialIcons[1] : specialIcons[3];
            specialBalloon = !specialBalloon;
        }
        else
        {
            if(freeIndexes.Count == 0)
            {
                SetIndexes();
            }

            // Drawing a random entry and removing it means no pair repeats until the pool is
            // refilled.
            int index = Random.Range(0, freeIndexes.Count);
            int num = freeIndexes[index];
            freeIndexes.RemoveAt(index);

            lsprite = normalIcons[num];
            rsprite = normalIcons[num + 1];
        }

        for(int i = 0; i < leftItems.transform.childCount; i++)
        {
            var component = leftItems.transform.GetChild(i).GetComponent<SpriteRenderer>();
            component.sprite = lsprite;
        }
        for(int i = 0; i < rightItems.transform.childCount; i++)
        {
            var component = rightItems.transform.GetChild(i).GetComponent<SpriteRenderer>();
            component.sprite = rsprite;
        }
    }

    void SetIndexes()
    {
        // Adds one even index per pair; with six sprites the pool becomes 0, 2 and 4.
        for(int i = 0; i < normalIcons.Length / 2; i++)
        {
            freeIndexes.Add(i * 2);
        }
    }

    /// <summary>
    /// Starts each child's fall with a random gap of 0.01 to 0.05 seconds, so the items land one
    /// after another rather than together.
    /// </summary>
    IEnumerator DropItemsTop(GameObject items)
    {
        for(int i = 0; i < items.transform.childCount; i++)
        {
            StartCoroutine(DropTop(items.transform.GetChild(i).gameObject));
            yield return new WaitForSeconds(Random.Range(0.01f, 0.05f));
        }
    }
    /// <summary>
    /// Drops the object 8 units in 0.4 seconds, then after a short pause plays the landing sound
    /// and bounces 0.1 up and 0.1 back down, so it ends exactly 8 units lower.
    /// </summary>
    IEnumerator DropTop(GameObject g)
    {
        //drop from top           
        var hash = new Hashtable();
        hash.Add("y", -8.0f);
        hash.Add("time", 0.4f);
        hash.Add("easetype", iTween.EaseType.linear);
        iTween.MoveBy(g, hash);
         
        yield return new WaitForSeconds(0.45f); 
        //bounch
        Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_ONAJIKAZU_FALL_BEFORE, false);

        hash = new Hashtable();
        hash.Add("y", 0.1f);
        hash.Add("time", 0.05f);
        hash.Add("easetype", iTween.EaseType.easeOutBack);
        iTween.MoveBy(g, hash);

        yield return new WaitForSeconds(0.055f);

        hash = new Hashtable();
        hash.Add("y", -0.1f);
        hash.Add("time", 0.05f);
        hash.Add("easetype", iTween.EaseType.easeInBack);
        iTween.MoveBy(g, hash);
    }

    IEnumerator EnableButtons(int buttonCount)
    {
        yield return new WaitForSeconds(0.6f+buttonCount*0.05f);
        equalButton.SetActive(true);
        equalButton.GetComponent<Button>().interactable = true;
        notequalButton.SetActive(true);
        notequalButton.GetComponent<Button>().interactable = true;
    }

    /// <summary>
    /// b is true for the equal button; only the chosen button stays visible while the answer is
    /// checked.
    /// </summary>
    public void Decide(bool b)
    {
        this.OnClickAnswer();
        Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_SUBMIT, false);
        equalButton.SetActive(b);
        notequalButton.SetActive(!b);
        StartCoroutine(Check(b));
    }

    IEnumerator Check(bool isEqual)
    {
        equalButton.GetComponent<Button>().interactable = false;
        notequalButton.GetComponent<Button>().interactable = false;
      
        yield return new WaitForSeconds(0.2f);

        // Plain and to-delete watermelons both count against the melons: for example, 5 melons, 3
        // wmelon and 2 wmelontodelete give diffNum 0, so only an equal answer is correct.
        GameObject[] wmelons = GameObject.FindGameObjectsWithTag("wmelon");
        GameObject[] melons = GameObject.FindGameObjectsWithTag("melon");
        // Sorting by sibling index pairs the i-th watermelon to remove with the i-th one to
        // appear; the loop below indexes wmelonstoappear by the to-delete count, so there must be
        // at least as many watermelons to appear.
        GameObject[] wmelonstodelete = GameObject.FindGameObjectsWithTag("wmelontodelete").OrderBy(g => g.transform.GetSiblingIndex()).ToArray();
        GameObject[] wmelonstoappear = GameObject.FindGameObjectsWithTag("wmelontoappear").OrderBy(g => g.transform.GetSiblingIndex()).ToArray();
        int diffNum = melons.Length - wmelons.Length - wmelonstodelete.Length;

        bool isCorrect = (diffNum == 0 && isEqual) || (diffNum != 0 && !isEqual);
        var wmelontomove= wmelonstodelete.Length;

        Vector3[] positionsd = new Vector3[wmelontomove];
        Vector3[] positionsa = new Vector3[wmelontomove];
        
        for(int i = 0; i < wmelontomove;i++)
        {
            // Fades each removed watermelon to 10% opacity instead of hiding it.
            Color col = wmelonstodelete[i].GetComponent<SpriteRenderer>().material.color;
            col.a = 0.1f;
            wmelonstodelete[i].GetComponent<SpriteRenderer>().material.color = col;
            wmelonstodelete[i].GetComponent<SpriteRenderer>().material.shader = Shader.Find("Transparent/Diffuse");
            
            positionsd[i] = wmelonstodelete[i].transform.position;
            positionsa[i] = wmelonstoappear[i].transform.position;

            Debug.Log("["+ i +"]"+"d:"+ positionsd[i] +"a:"+ positionsa[i]);
        }

        Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_ONAJIKAZU_MOVE, false);
        for(int i = 0; i < wmelontomove;i++)
        {
            // Each replacement starts where its paired watermelon stood and slides to its own
            // place.
            wmelonstoappear[i].transform.position = positionsd[i];
            wmelonstoappear[i].GetComponent<SpriteRenderer>().enabled = true;
            MoveWatermelon(wmelonstoappear[i], positionsa[i]);
        }

        pOut = p;
        qOut = q;

        yield return new WaitForSeconds(0.4f);
        StartCoroutine(DropItemsDown(pOut));
        StartCoroutine(DropItemsDown(qOut));

        // Incremented before submitting, so the next question's SetImages sees the new total.
        answerCount++;

        yield return SubmitAnswer(isCorrect, isEqual.ToString());
    }

    /// <summary>
    /// Waits 0.8 seconds, then sends each child 9 units down with a fall sound. The null checks
    /// stop the coroutine if the group is destroyed in the meantime, because Unity's == treats a
    /// destroyed object as null.
    /// </summary>
    IEnumerator DropItemsDown(GameObject items)
    {
        yield return new WaitForSeconds(0.8f);
        if(items == null)
        {
            yield break;
        }
        int itemCount = items.transform.childCount;
        for(int i = 0;  i < itemCount; i++)
        {
            yield return new WaitForSeconds(Random.Range(0.01f, 0.05f));
            if(items == null)
            {
                yield break;
            }

            var hash = new Hashtable();         
            hash.Add("y", -9.0f);
            hash.Add("time", 0.4f);
            hash.Add("easetype", iTween.EaseType.easeInCirc);
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_ONAJIKAZU_FALL_AFTER, false);
            iTween.MoveBy(items.transform.GetChild(i).gameObject, hash);
        }
    }

    void MoveWatermelon(GameObject obj, Vector3 vg)
    {
        var hash = new Hashtable();
        hash.Add("position", vg);
        hash.Add("time", 0.5f);
        hash.Add("easetype", iTween.EaseType.easeInCubic);
        iTween.MoveTo(obj, hash);
    }

    public override void Skip()
    {
        StartCoroutine(WaitAndSkip());
    }

    /// <summary>
    /// Drops the current groups as an answer would, but without grading the round or adding to
    /// answerCount, and hands over to the base Skip after 2 seconds.
    /// </summary>
    IEnumerator WaitAndSkip()
    {
        equalButton.GetComponent<Button>().interactable = false;
        notequalButton.GetComponent<Button>().interactable = false;

        pOut = p;
        qOut = q;
        StartCoroutine(DropItemsDown(pOut));
        StartCoroutine(DropItemsDown(qOut));
        yield return new WaitForSeconds(2.0f);
        base.Skip();
    }

    /// <summary>
    /// There is nothing to destroy on the first question, or before any group has been answered or
    /// skipped.
    /// </summary>
    void DestroyAll()
    {
        if(isFirstQuestion || pOut == null || qOut == null)
        {
            return;
        }
        Destroy(pOut);
        Destroy(qOut);
    }
}
}
