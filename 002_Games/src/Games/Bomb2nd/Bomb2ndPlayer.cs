/*
 * Drives a grid-stepping player with iTween, keeps an undo history of its steps, and tracks bombs
 * it picks up and spends on doors. Move starts a 0.3 second tween one unit along x or z and marks
 * the controller busy. CompleteHandler ends the step, frees the controller and stores the final
 * pose in the newest Turn. Trigger callbacks record what each step changed in that Turn, and Back
 * rewinds one real step by teleporting and restoring those objects. ResetTurns must run before
 * Move, Back or the key, door and lift triggers, since they all index turns.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Games.Bomb2nd
{
public class Bomb2ndPlayer : MonoBehaviour 
{
    [SerializeField] GameObject player;
    [SerializeField] GameObject particle;
    [SerializeField] Bomb2ndController controller;
    [SerializeField] Transform bombHolder;
    [SerializeField] GameObject bombPiece;
    /// <summary>
    /// One icon per bomb held, newest last, kept in step with bombCount; RemoveBombAmmo always
    /// takes the last one.
    /// </summary>
    IList<GameObject> bombPieces = new List<GameObject>();

    /// <summary>
    /// Undo history: entry 0 is the start pose, and each later entry is one step, holding its end
    /// pose and the objects that step changed.
    /// </summary>
    IList<Turn> turns;
    bool isMoving;
    bool isPressing;
    bool isFinished;
    bool isTimeOver;
    /// <summary>
    /// Set while Back runs; Move refuses to start, and OnTriggerExit treats a "once" exit as the
    /// end of a rewind instead of starting a lift.
    /// </summary>
    bool isBack;
    bool resetting;
    bool skipping;

    int triggerExitCount;
    int triggerCompletedCount;
    /// <summary>
    /// Pose and facing before the current step, used by PlayBack to bounce the player back after a
    /// blocked move.
    /// </summary>
    Vector3 current;
    Vector3 currentDirection;
    /// <summary>
    /// These move by 0.5 per bomb held: with two bombs they read 4 and -11. Init and reaching
    /// Finish put them back to 3 and -12.
    /// </summary>
    float keyX = 3;
    float keyZ = -12;
    int bombCount;
    bool isInitialPosition = true;

    /// <summary>
    /// A Turn's bomb and crate are what Back reactivates when it undoes that step.
    /// </summary>
    class Turn
    {
        public Vector3 position;
        public Vector3 rotation;
        public GameObject ground;
        public GameObject bomb;
        public GameObject crate;
    }

    /// <summary>
    /// Starts a fresh history whose only entry is the player's current pose and the given ground.
    /// It also zeroes both lift counters so Move and Back are not blocked by a stale lift.
    /// </summary>
    public void ResetTurns(GameObject currentGround)
    {
        var start = new Turn();
        start.position = player.transform.position;
        start.rotation = player.transform.eulerAngles;
        start.ground = currentGround;

        triggerExitCount = 0;
        triggerCompletedCount = 0;
        turns = new List<Turn>();
        turns.Add(start);
    }

    /// <summary>
    /// Resets bomb state for a new round and destroys every ammo icon; it does not reset turns,
    /// isMoving or isFinished.
    /// </summary>
    public void Init()
    {
        keyX = 3;
        keyZ = -12;
        bombCount = 0;
        isInitialPosition = true;

        resetting = false;
        skipping = false;
        for (int i =  0; i < bombPieces.Count; ++i) {
            Destroy(bombPieces[i]);
        }
        bombPieces = new List<GameObject>();
    }

    public void UnFinished()
    {
        isFinished = false;
    }

    public void TimeOver()
    {
        isTimeOver = true;
    }

    /// <summary>
    /// iTween completion callback for both Move and PlayBack. After a bounce, the stored pose
    /// equals the previous entry's, which is how Back later spots and drops that entry.
    /// </summary>
    public void CompleteHandler()
    {
        isMoving = false;
        controller.Free();

        turns[turns.Count-1].position = player.transform.position;
        turns[turns.Count-1].rotation = player.transform.eulerAngles;
    }
    
    public void OnTriggerExit(Collider col)
    {
        if (col.gameObject.tag == "once" && !isBack)
        {
            // The exit counter rises here and the completed counter when the lift tween ends;
            // Back and Move refuse to run unless they are equal.
            triggerExitCount += 1;
            // Tweens the player to y = 1.9 over one second, and LiftCompleteHandler is called on
            // this object when the tween ends.
            iTween.MoveTo(player,iTween.Hash("y",1.9f,"time",1,"easetype","easeInQuint","oncomplete","LiftCompleteHandler","oncompletetarget",gameObject));

            // Count-2 is the entry before the step now running, so this needs at least two
            // entries; the collider just left is stored there.
            turns[turns.Count-2].ground = col.gameObject;
        }
        else if (col.gameObject.tag == "once")
        {
            isBack = false;
        }
    }

    void LiftCompleteHandler()
    {
        triggerCompletedCount += 1;
    }

    /// <summary>
    /// Keeps at most one particle effect: old ones are destroyed first, a new one is spawned at the
    /// door unless time is over, and the door is hidden either way.
    /// </summary>
    public void OnOpenedDoorEnter(Collider col)
    {
        GameObject[] particles;
        particles = GameObject.FindGameObjectsWithTag("particle");
        foreach (GameObject particle2 in particles)
        {
            Destroy(particle2);
        }

        if (!isTimeOver)
        {
            GameObject particleInstance = Instantiate(particle,col.transform.position,Quaternion.identity);
            Vector3 rot = particleInstance.transform.rotation.eulerAngles;
            // Sets the effect's x rotation to -0.5 degrees and keeps its y and z.
            rot.x = -0.5f;
            particleInstance.transform.rotation = Quaternion.Euler(rot);
        }

        col.gameObject.SetActive(false);
    }

    public void OnTriggerEnter(Collider col)
    {
        if (col.gameObject.tag == "key") 
        {    
            // The key is only deactivated, not destroyed, so Back can bring it back.
            col.gameObject.SetActive (false);
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_BAKUDAN_GET_BOMB);

            keyX += 0.5f;
            keyZ += 0.5f;         
            bombCount += 1;
            // Recorded on the newest Turn so Back can undo the pickup.
            turns[turns.Count-1].bomb = col.gameObject;

            AddBombAmmo();
        }
        else if (col.tag == "Finish") 
        {
            isFinished = true;
            // isFinished blocks further Move and Back calls while the controller moves to the next
            // level.
            StartCoroutine(controller.LoadNextMeiro());
            keyX = 3;
            keyZ = -12;
        }
        else if (col.tag == "fence" || col.tag == "block")
        {
            // Fences and blocks bounce the player back to the pose saved in current.
            PlayBack();
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_MAZE_CRASH);
        }
        else if (col.tag == "door")
        {
            if (bombCount > 0)
            {
                bombCount -= 1;
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_BAKUDAN_DOKAAAN);

                keyX -= 0.5f;
                keyZ -= 0.5f;

                // Disabling the collider stops the door from triggering again; Back re-enables it
                // when it reactivates the door.
                col.GetComponent<Collider>().enabled = false;
                OnOpenedDoorEnter(col);

                turns[turns.Count-1].crate = col.gameObject;

                RemoveBombAmmo();
            }
            else{
                // With no bombs, a door acts like a fence.
                PlayBack();
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_MAZE_CRASH);
            }
        }
    }

    /// <summary>
    /// Sets the layer on this transform and, depth first, on every descendant.
    /// </summary>
    void SetLayerRecursively(Transform key, string layerName)
    {
        key.gameObject.layer = LayerMask.NameToLayer(layerName);

        foreach (Transform child in key.transform)
        {
            SetLayerRecursively(child, layerName);
        }
    }

    public void Move(int i)
    {
        // A step starts only when no move, rewind, reset or skip is running, the game is neither
        // finished nor timed out, and every lift that started has finished.
        if (isTimeOver || isFinished || isMoving || resetting || skipping || isBack || triggerCompletedCount != triggerExitCount)
            return;

        controller.Busy();
        // A new Turn is added only when the last step moved the player more than 0.1 from the
        // entry before it. Example: a move blocked by a fence ends where it started, so the next
        // Move writes into that same entry.
        if (turns.Count == 1 || Vector3.Distance(turns[turns.Count-1].position, turns[turns.Count-2].position) > 0.1)
        {
            turns.Add(new Turn());
        }

        isMoving = true;
        isInitialPosition = false;

        // The button sound plays only while isPressing is false, and isPressing is set to true
        // right after.
        if (!isPressing)
        {
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_MEIROBUTTON);
        }
        
        isPressing = true;
        

        // Direction codes: 0 moves +z facing 180, 1 moves +x facing -90, 2 moves -z facing 0, and
        // 3 moves -x facing 90. Each branch saves the start pose in current before its 0.3 second
        // tween.
        if (i == 0) 
        {
            iTween.RotateTo(player,iTween.Hash("rotation",new Vector3(0,180,0)));
            currentDirection = new Vector3(0,180,0);
            Hashtable ht = new Hashtable();
            current = player.transform.position;
            ht.Add("x",player.transform.position.x);
            ht.Add("y",player.transform.position.y);
            ht.Add("z",player.transform.position.z + 1);
            ht.Add("time",0.3);
            ht.Add("oncomplete","CompleteHandler");
            ht.Add("oncompletetarget",gameObject);
            iTween.MoveTo(player,ht);
            
        }
        if (i == 2) 
        {
            iTween.RotateTo(player,iTween.Hash("rotation",new Vector3(0,0,0)));
            currentDirection = new Vector3(0,0,0);
            Hashtable ht = new Hashtable();
            current = player.transform.position;
            ht.Add("x",player.transform.position.x);
            ht.Add("y",player.transform.position.y);
            ht.Add("z",player.transform.position.z-1);
            ht.Add("time",0.3);
            ht.Add("oncomplete","CompleteHandler");
            ht.Add("oncompletetarget",gameObject);
            iTween.MoveTo(player,ht);
            
        }
        if (i == 1)
        {
            iTween.RotateTo(player,iTween.Hash("rotation",new Vector3(0,-90,0)));
            currentDirection = new Vector3(0,-90,0);
            Hashtable ht = new Hashtable();
            current = player.transform.position;
            ht.Add("x",player.transform.position.x+1);
            ht.Add("y",player.transform.position.y);
            ht.Add("z",player.transform.position.z);
            ht.Add("time",0.3);
            ht.Add("oncomplete","CompleteHandler");
            ht.Add("oncompletetarget",gameObject);
            iTween.MoveTo(player,ht);
            
        }
        if (i == 3)
        {
            iTween.RotateTo(player,iTween.Hash("rotation",new Vector3(0,90,0)));
            currentDirection = new Vector3(0,90,0);
            Hashtable ht = new Hashtable();
            current = player.transform.position;
            ht.Add("x",player.transform.position.x-1);
            ht.Add("y",player.transform.position.y);
            ht.Add("z",player.transform.position.z);
            ht.Add("time",0.3);
            ht.Add("oncomplete","CompleteHandler");
            ht.Add("oncompletetarget",gameObject);
            iTween.MoveTo(player,ht);
            
        }
    }

    /// <summary>
    /// Returns over 0.3 seconds to the pose saved at the start of the step. CompleteHandler still
    /// runs, clearing isMoving and overwriting the newest Turn with that pose.
    /// </summary>
    public void PlayBack()
    {
        Hashtable ht = new Hashtable();
        
        ht.Add("x",current.x);
        ht.Add("y",current.y);
        ht.Add("z",current.z);
        ht.Add("time",0.3f);
        ht.Add("oncomplete","CompleteHandler");
        ht.Add("oncompletetarget",gameObject);
        iTween.MoveTo(player,ht);

        iTween.RotateTo(player,iTween.Hash("rotation",currentDirection));
    }

    /// <summary>
    /// Rewinds one real step at once, without a tween, and needs at least two entries.
    /// </summary>
    public void Back()
    {
        if (isTimeOver || isFinished || isMoving || triggerCompletedCount != triggerExitCount || turns.Count < 2)
            return;
        isBack = true;

        // Drops trailing entries that did not move the player, such as bounces; if fewer than two
        // entries are left, there is nothing to rewind.
        while (Vector3.Distance(turns[turns.Count-1].position, turns[turns.Count-2].position) < 0.1)
        {
            turns.Remove(turns[turns.Count-1]);
            if (turns.Count < 2)
            {
                isBack = false;
                return;
            }
        }

        var target = turns[turns.Count-2];

        // Teleports to the end pose of the step before the one being undone.
        player.transform.position = target.position;
        player.transform.eulerAngles = target.rotation;

        // Undoes a pickup: the key returns, and one bomb and its icon are taken away.
        if (turns[turns.Count-1].bomb != null)
        {
            turns[turns.Count-1].bomb.SetActive(true);
            bombCount -= 1;
            RemoveBombAmmo();
        }

        // Undoes a door: the door and its collider return, and the spent bomb and its icon are
        // given back.
        if(turns[turns.Count-1].crate != null)
        {
            turns[turns.Count-1].crate.SetActive(true);
            turns[turns.Count-1].crate.GetComponent<Collider>().enabled = true;
            bombCount += 1;
            AddBombAmmo();
        }

        turns.Remove(turns[turns.Count-1]);
        isBack = false;
    }

    void AddBombAmmo()
    {
        var piece = Instantiate(bombPiece, bombHolder);
        bombPieces.Add(piece);
    }

    /// <summary>
    /// Does nothing when there are no icons; otherwise destroys the newest.
    /// </summary>
    void RemoveBombAmmo()
    {
        if (bombPieces.Count == 0)
            return;

        Destroy(bombPieces[bombPieces.Count-1]);
        bombPieces.RemoveAt(bombPieces.Count-1);
    }
}
}
