/*
 * Builds a 20 by 20 maze level from a CSV layout held in Resources and tears down the previous
 * level. LoadQuestion loads the layout named by the question's "name" entry into layoutDataFile
 * and seeds Random. It then calls DestroyLevel before Generate, so the tag-based sweep runs before
 * the new objects exist. Generate reads each cell's first and optional second character and places
 * objects from the prefabs array, then moves the player to its start cell. LoadNextMeiro is a
 * coroutine that runs OnClickAnswer and then waits on the base class's SubmitAnswer(true).
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Games.Bomb
{
public class BombController : IGameController
{
    #region inspector
    /// <summary>
    /// Generate picks prefabs by index. Index 0 is placed for '_' cells and 1 for '|' cells, with
    /// both placed for 'L'. Index 2 is placed for 'G', 3 on interior cells that are not "1", 4 for
    /// A to E, 5 for a to e, and 6 once at (0, 2, 0), so the array needs at least seven entries.
    /// </summary>
    [SerializeField] GameObject[] prefabs;
    [SerializeField] GameObject player;
    #endregion

    /// <summary>
    /// Set by LoadQuestion and read again by Generate, so Generate must only run after a load; it
    /// stays null until then.
    /// </summary>
    TextAsset layoutDataFile = null;
    readonly IList<int> ptToLevel = new List<int>{0, 50, 200, 500, 800};

    public override void LoadQuestion(Dictionary<string, object> question)
    {
        base.LoadQuestion(question);
        // The asset path is the game-asset directory plus "Bomb/" plus the question name; if no
        // asset matches, Resources.Load returns null and reading .text below throws.
        layoutDataFile = (TextAsset)Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "Bomb/" + nextQuestion["name"]);

        Debug.Log("name: " + nextQuestion["name"] + " level: " + nextQuestion["level"]);
        string[,] grid = CSVReader.SplitCsvGrid(layoutDataFile.text);
        // Seeds Unity's random generator with the millisecond part of the clock, a value from 0 to
        // 999.
        Random.InitState(System.DateTime.Now.Millisecond);
        // Old level objects are removed before Generate adds new ones, so the tag search does not
        // catch the new level.
        DestroyLevel();
        Generate();
    }

    void Generate()
    {
        // Cell (column j, row i) lands at x = -9 + j, z = 10 - i: cell [0,0] is at (-9, 2.5, 10)
        // and cell [19,19] at (10, 2.5, -9).
        int start_z=10;
        int start_x=-9;

        string[,] grid = CSVReader.SplitCsvGrid(layoutDataFile.text);
        var fenceX = prefabs[3];

        // Calls UnFinished on every script of the player object that defines it, before the
        // level's objects are placed.
        player.SendMessage("UnFinished");
        Instantiate(prefabs[6], new Vector3(0f, 2f, 0f), Quaternion.identity);
        // The grid is read as grid[column, row] and must be at least 20 by 20.
        for (int i=0; i<20;i++)
        {
            for (int j=0;j<20;j++)
            {
                // Every cell except those in the last row and last column gets the prefabs[3]
                // object one unit toward -z unless its text is exactly "1"; a cell like "1P" still
                // gets one.
                if (i!=19 && j!=19 && grid[j,i]!= "1")
                {
                    Instantiate(fenceX, new Vector3(start_x, 2.5f, start_z - 1), Quaternion.identity);
                }
                // Each cell needs at least one character, since Substring(0, 1) throws on an empty
                // string; only the second character is kept as frag, and anything after it is
                // ignored.
                string type = grid[j, i].Substring(0, 1);
                string frag = string.Empty;
                if (grid[j,i].Length > 1)
                {
                    frag = grid[j, i].Substring(1, 1);
                }

                // Example: "L" places both pieces, the first offset one unit toward -z and the
                // second at the cell centre.
                if (type == "_")
                {
                    Instantiate(prefabs[0], new Vector3(start_x, 2.5f, start_z - 1), Quaternion.identity);
                }
                else if (type == "|")
                {
                    Instantiate(prefabs[1], new Vector3(start_x, 2.5f, start_z), Quaternion.identity);
                }
                else if (type == "L")
                {
                    Instantiate(prefabs[0], new Vector3(start_x, 2.5f, start_z - 1), Quaternion.identity);
                    Instantiate(prefabs[1], new Vector3(start_x, 2.5f, start_z), Quaternion.identity);
                }

                // A start marker in either character moves the object named Player; because this
                // is an else-if chain, a cell marked with both P and G gets no goal.
                if (type == "P" || frag == "P")
                {
                    GameObject.Find("Player").transform.position = new Vector3(start_x, 2.5f, start_z);
                }
                else if (type == "G" || frag == "G")
                {
                    // Rotated 90 degrees about x and placed at height 2.535 rather than 2.5.
                    Instantiate(prefabs[2], new Vector3(start_x, 2.535f, start_z), Quaternion.Euler(90, 0, 0));
                }

                GameObject key;

                // Upper-case A to E place a key named after its letter, and lower-case a to e
                // place an opened key; each pair shares one colour. Only the first match in this
                // chain is used per cell, so a cell such as "Aa" yields just the key A.
                if (type == "A" || frag == "A")
                {
                    key = Instantiate(prefabs[4], new Vector3(start_x, 2.5f, start_z), Quaternion.identity);
                    key.name="A";
                    // The key's renderer sits three levels below its root, while the opened key's
                    // sits two levels below, so the two kinds of branch walk different child
                    // paths.
                    key.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Renderer>().material.color=new Color(0.1f,1f,0);
                }
                else if (type == "a" || frag == "a")
                {
                    GameObject KeyOpened;
                    KeyOpened = Instantiate(prefabs[5], new Vector3(start_x, 2.5f, start_z), Quaternion.Euler(0f, 220.0f,330f));
                    KeyOpened.name="a";
                    KeyOpened.transform.GetChild(0).GetChild(0).GetComponent<Renderer>().material.color=new Color(0.1f,1f,0);
                }
                else if (type == "B" || frag == "B")
                {
                    key = Instantiate(prefabs[4], new Vector3(start_x, 2.5f, start_z), Quaternion.identity);
                    key.name="B";
                    key.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Renderer>().material.color=new Color(0.3f,0.5f,0.5f);
                }
                else if (type == "b" || frag == "b")
                {
                    GameObject KeyOpened;
                    KeyOpened = Instantiate(prefabs[5], new Vector3(start_x, 2.5f, start_z), Quaternion.Euler(0f, 220.0f,330f));
                    KeyOpened.name="b";
                    KeyOpened.transform.GetChild(0).GetChild(0).GetComponent<Renderer>().material.color=new Color(0.3f,0.5f,0.5f);
                }
                else if (type == "C" || frag == "C")
                {
                    key = Instantiate(prefabs[4], new Vector3(start_x, 2.5f, start_z), Quaternion.identity);
                    key.name="C";
                    key.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Renderer>().material.color=new Color(1f,0.3f,1);
                }
                else if (type == "c" || frag == "c")
                {
                    GameObject KeyOpened;
                    KeyOpened = Instantiate(prefabs[5], new Vector3(start_x, 2.5f, start_z), Quaternion.Euler(0f, 220.0f,330f));
                    KeyOpened.name="c";
                    KeyOpened.transform.GetChild(0).GetChild(0).GetComponent<Renderer>().material.color=new Color(1f,0.3f,1);
                }
                else if (type == "D" || frag == "D")
                {
                    key = Instantiate(prefabs[4], new Vector3(start_x, 2.5f, start_z), Quaternion.identity);
                    key.name="D";
                    key.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Renderer>().material.color=new Color(0.8f,0,0);
                }
                else if (type == "d" || frag == "d")
                {
                    GameObject KeyOpened;
                    KeyOpened = Instantiate(prefabs[5], new Vector3(start_x, 2.5f, start_z), Quaternion.Euler(0f, 220.0f,330f));
                    KeyOpened.name="d";
                    KeyOpened.transform.GetChild(0).GetChild(0).GetComponent<Renderer>().material.color=new Color(0.8f,0,0);
                }
                else if (type == "E" || frag == "E")
                {
                    key = Instantiate(prefabs[4], new Vector3(start_x, 2.5f, start_z), Quaternion.identity);
                    key.name="E";
                    key.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Renderer>().material.color=new Color(0.1f,0,1);
                }
                else if (type == "e" || frag == "e")
                {
                    GameObject KeyOpened;
                    KeyOpened = Instantiate(prefabs[5], new Vector3(start_x, 2.5f, start_z), Quaternion.Euler(0f, 220.0f,330f));
                    KeyOpened.name="e";
                    KeyOpened.transform.GetChild(0).GetChild(0).GetComponent<Renderer>().material.color=new Color(0.1f,0,1);
                }

                // Advance one column; after each row z drops by one and x returns to -9.
                start_x+=1;
            }
            start_z-=1;
            start_x=-9;
        }
    }

    public IEnumerator LoadNextMeiro()
    {
        OnClickAnswer();
        yield return SubmitAnswer(true);
    }

    /// <summary>
    /// Destroys every active object carrying one of six tags: wall, ground, key, Finish, opened and
    /// particle. Unity's Destroy takes effect at the end of the frame, so these objects still exist
    /// while Generate runs in the same call.
    /// </summary>
    void DestroyLevel () 
    {
        var walls = GameObject.FindGameObjectsWithTag ("wall");
        for (var i = 0; i < walls.Length; i++) {
            Destroy (walls [i]);	
        }

        var planes = GameObject.FindGameObjectsWithTag ("ground");
        for (var i = 0; i < planes.Length; i++) {
            Destroy (planes [i]);	
        }

        var keys = GameObject.FindGameObjectsWithTag ("key");
        for (var i = 0; i < keys.Length; i++) {
            Destroy (keys [i]);	
        }

        var fence = GameObject.FindGameObjectsWithTag ("Finish");
        for (var i = 0; i < fence.Length; i++) {
            Destroy (fence [i]);	
        }
        var opener = GameObject.FindGameObjectsWithTag ("opened");
        for (var i = 0; i < opener.Length; i++) {
            Destroy (opener [i]);	
        }

        var particles = GameObject.FindGameObjectsWithTag ("particle");
        for (var i = 0; i < particles.Length; i++) {
            Destroy (particles [i]);	
        }
    }
}
}
