/*
 * Runs a puzzle where the player moves across a grid of numbered regions, each step going to an
 * unvisited region that shares an edge with the current one, and may enter the goal region only
 * after visiting every other. LoadQuestion parses the grid, builds the panels and the region
 * adjacency table, then starts three coroutines that wait for the end of the frame so panel
 * positions are laid out before border lines, region centers and colors are computed. Clicks
 * arrive from the panels through OnSelectRegion, which sinks the region being left, pushes the new
 * one onto path and recolors, while OnClickBack pops path and restores the region returned to.
 * isSelecting blocks new input while a move animates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Games.AroundTheWorld
{
    public class AroundTheWorldController : IGameController
    {
        //// constant properties.

        // identifiers of goal flag.
        private readonly int goalId = 1;

        // initial color of the image.
        private readonly string initColorStr = "FFFFFF";
        
        // hole(the color of the sea) of the image.
        private readonly string holeColorStr = "000000";
        
        // color of the regions already passed.
        private readonly string pathColorStr = "888888";

        // miminum coordinate value of the x position.
        private readonly float minX = -240;

        // maximum coordinate value of the y position.
        private readonly float maxY = 240;

        // is the display size of field.
        private readonly float fieldSize = 800;
        
        /// <summary>
        /// Distance scale for sinking: SinkIsland lowers a region's panels by a third of this, 100
        /// units below their laid-out height, while they fade.
        /// </summary>
        private readonly float infY = 300;

        // fading time of the panel.
        private readonly float fadingTime = 0.5f;
        
        // used to get the position of the neighbor panels.
        private readonly int[] di = new int[4]{1, 0, -1, 0};
        
        // used to get the position of the neighbor panels.
        private readonly int[] dj = new int[4]{0, 1, 0, -1};

        //// Inspector

        // Panel's Prefab.
        [SerializeField]
        private GameObject panelBase;
        
        // Panel's Prefab. (include some edges).
        [SerializeField]
        private GameObject panelBaseWithWall;

        // Panel's Squares Prefab.
        [SerializeField]
        private GridLayoutGroup panelGroupBase;

        // Lines Prefab.
        [SerializeField]
        private GameObject lineObject;

        // Player's Prefab.
        [SerializeField]
        private GameObject playerObject;
        /// <summary>
        /// Instance of playerObject placed under the grid; it is moved to the center of the region
        /// on top of path.
        /// </summary>
        private GameObject player;

        // Flag Prefab.
        [SerializeField]
        private GameObject goalObject;
        /// <summary>
        /// Instance of goalObject, placed at the center of region goalId once centers are computed.
        /// </summary>
        private GameObject goalFlg;
        
        //// variables.
        private GridLayoutGroup panelGroup;
        /// <summary>
        /// The scene object named GameCanvas; the grid and the back button are looked up under it.
        /// </summary>
        private GameObject canvas;
        /// <summary>
        /// Region the path starts from; LoadQuestion pushes it onto path and marks it used.
        /// </summary>
        private readonly int startId;

        // used when animating is occurring.
        private bool isSelecting = false;
        
        /// <summary>
        /// Region id of each cell, row by row from the top; -1 is sea, and every other value is a
        /// region id counted from 0.
        /// </summary>
        private int[,] field;

        // number of width of the field.
        private int fieldWidth;
        
        // number of height of the field.
        private int fieldHeight;
        
        /// <summary>
        /// Anchored position, per region, where the player or flag sprite is placed; filled by
        /// GetCenterPositions at the end of the loading frame.
        /// </summary>
        private Vector3[] centerPosition;
        /// <summary>
        /// True for the bottom-most land cell of each column, which gets the panel prefab with
        /// walls.
        /// </summary>
        private bool[,] lowestIsland;
        
        // number of regions in the field.
        private int numRegions;
        
        // connected[a,b] == true => region a is connected to region b.
        private bool[,] connected;
        
        // the top of path is the current region.
        private Stack<int> path;
        
        // used[regionId] = true -> it alreadly passed.
        private bool[] usedRegion;
        
        // handle the panels
        private GameObject[,] panels;
        /// <summary>
        /// Sink animation per cell, created in SinkIsland.
        /// </summary>
        private Sequence[,] seqs;
        
        // Size of the each panel.
        private float sideLen;

        // initial coordinate of the each panel.
        private Vector3[,] initialCoordinates;
        
        // handle the lines which is drawn at board's border.
        private LineRenderer[] borderLines;
        /// <summary>
        /// Count of lines stored so far in borderLines, which is also the next free slot.
        /// </summary>
        private int numBorderLines;
        
        // colors in the game.
        private Color initColor, holeColor, pathColor;
        private Hashtable hs;

        public AroundTheWorldController(){}

        /// <summary>
        /// Creates the grid under GameCanvas, parses the three colors and places the player and
        /// flag inside the grid so they share its coordinates with the panels; LoadQuestion relies
        /// on panelGroup, player and goalFlg existing, so this runs first.
        /// </summary>
        public override void Load()
        {
            canvas = GameObject.Find("GameCanvas");
            panelGroup = Instantiate(panelGroupBase);
            panelGroup.transform.SetParent(canvas.transform, false);

            initColor = ToColor(initColorStr);
            holeColor = ToColor(holeColorStr);
            pathColor = ToColor(pathColorStr);

            player = Instantiate(playerObject);
            player.transform.SetParent(panelGroup.transform, false);
            goalFlg =  Instantiate(goalObject);
            goalFlg.transform.SetParent(panelGroup.transform, false);
            base.Load();
        }
        
        /// <summary>
        /// Load the question config of the controller.
        /// </summary>
        public override void LoadQuestion(Dictionary<string, object> question)
        {
            // Clears the previous puzzle's panels and lines but keeps player and flag, and reopens
            // input in case the last puzzle ended mid-move.
            DestroyAll();
            isSelecting = false;
            
            // question["field"] is a list of rows, each a list of numbers; the width comes from
            // the first row, so every row must have at least that many entries, and an empty list
            // fails at _field[0].
            var _field = question["field"] as List<object>;
            fieldHeight = _field.Count;
            var __field = _field[0] as List<object>;
            fieldWidth = __field.Count;

            
            field = new int[fieldHeight, fieldWidth];
            
            for (int i = 0; i < fieldHeight; i++)
            {
                var row = _field[i] as List<object>;
                for (int j = 0; j < fieldWidth; j++)
                {
                    // Convert.ToInt32 accepts any boxed numeric type, such as the long or double a
                    // JSON reader may produce.
                    field[i, j] = Convert.ToInt32(row[j]);
                }
            }

            // Marks, for each column, the lowest cell that is not sea: scanning upward, the first
            // cell other than -1 clears isLowestIsland, so no cell above it is marked, and a
            // column of only sea has no mark.
            lowestIsland = new bool[fieldHeight, fieldWidth];
            for (int j = 0; j < fieldWidth; j++)
            {
                // line search from the end.
                bool isLowestIsland = true;
                for (int i = fieldHeight - 1; i >= 0; i--)
                {
                    //  search blank and island
                    if (isLowestIsland && field[i, j] != -1)
                    {
                        isLowestIsland = false;
                        lowestIsland[i, j] = true;
                    }
                    else
                    {
                        lowestIsland[i, j] = false;
                    }
                }
            }
            
            // numRegions is the largest id plus one; ids 0 to 3 give 4, and the sea's -1 never
            // raises it.
            numRegions = 0;
            for (int i = 0; i < fieldHeight; i++)
            {
                for (int j = 0; j < fieldWidth; j++)
                {
                    numRegions = Math.Max(numRegions, field[i, j] + 1);
                }
            }

            // The grid wraps after fieldWidth cells, so panels added in row-major order land at
            // row i, column j.
            panelGroup.constraintCount = fieldWidth;

            // Square cells sized so the longer side fills fieldSize: a 4-row, 5-column field gives
            // 800 / 5 = 160 per cell.
            int maxSize = Math.Max(fieldHeight, fieldWidth);
            sideLen = fieldSize / maxSize;
            panelGroup.cellSize = new Vector2(sideLen, sideLen);
            float startX = minX + sideLen * (maxSize - fieldWidth) / 2;
            float startY = maxY - sideLen * (maxSize - fieldHeight) / 2;

            panelGroup.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 0 , 0);
            
            // Every cell gets a panel, sea included, so the grid order stays aligned with the
            // indices; sea panels are hidden through their CanvasGroup alpha.
            panels = new GameObject[fieldHeight, fieldWidth];
            seqs = new Sequence[fieldHeight, fieldWidth];
            for (int i = 0; i < fieldHeight; i++)
            {
                for (int j = 0; j < fieldWidth; j++)
                {
                    if (lowestIsland[i, j])
                    {
                        panels[i, j] = Instantiate(panelBaseWithWall);
                    }
                    else
                    {
                        panels[i, j] = Instantiate(panelBase);
                    }
                    
                    panels[i, j].GetComponent<AroundTheWorldPanelController>().Init(i, j);
                    
                    if (field[i, j] == -1) {
                        panels[i, j].GetComponent<CanvasGroup>().alpha = 0.0f;
                    }
                    
                    // Passing false keeps the prefab's local layout values instead of its world
                    // position when parenting.
                    panels[i, j].transform.SetParent(panelGroup.transform, false);
                }
            }

            // Make adjacency list.
            connected = new bool[numRegions, numRegions];
            // Only the lower (d = 0) and right (d = 1) neighbours are checked, which visits each
            // shared edge once; both directions are set so the table is symmetric, and pairs
            // involving sea or a region with itself are never linked.
            for (int i = 0; i < fieldHeight; i++)
            {
                for (int j = 0; j < fieldWidth; j++)
                {
                    for (int d = 0; d < 2; d++)
                    {
                        int ni = i + di[d];
                        int nj = j + dj[d];
                        if (ni >= fieldHeight || nj >= fieldWidth) continue;
                        int region0 = field[i, j];
                        int region1 = field[ni, nj];

                        if (region0 >= 0 && region1 >= 0 && region0 != region1)
                        {
                            connected[region0, region1] = true;
                            connected[region1, region0] = true;
                        }
                    }
                }
            }

            // The path starts with only startId, marked used so it cannot be re-entered and is
            // never popped by OnClickBack.
            usedRegion = new bool[numRegions];
            path = new Stack<int>();
            path.Push(startId);
            usedRegion[startId] = true; 
            
            // These coroutines wait for the end of the frame so the grid layout has positioned the
            // panels first; MakeColoring reads centerPosition, so it depends on GetCenterPositions
            // having run before it at that point.
            StartCoroutine(DrawBorderLines());
            StartCoroutine(GetCenterPositions());
            StartCoroutine(MakeColoring());

            // Later siblings draw on top, so the flag, then the player, then the back button
            // appear over the panels and border lines.
            goalFlg.transform.SetAsLastSibling();
            player.transform.SetAsLastSibling();

            Button backButton = canvas.GetComponentInChildren<Button>();
            backButton.transform.SetAsLastSibling();

        }
        /// <summary>
        /// Reads a six-digit hex string as three two-digit red, green and blue values; a shorter
        /// string throws in Substring.
        /// </summary>
        private Color ToColor(string str)
        {
            int r = Convert.ToInt32(str.Substring(0, 2), 16);
            int g = Convert.ToInt32(str.Substring(2, 2), 16);
            int b = Convert.ToInt32(str.Substring(4, 2), 16);
            return new Color(r, g, b, 255);
        }
        
        /// <summary>
        /// Picks a panel's color: sea gets holeColor, the current region (top of path) and
        /// unvisited regions get initColor, and other visited regions get pathColor with alpha set
        /// to 0.
        /// </summary>
        private Color GetColor(int i, int j)
        {
            if (field[i, j] == -1) {
                return holeColor;
            }
            if (usedRegion[field[i, j]])
            {
                if (field[i, j] == path.Peek()) return initColor;
                
                Color passedColor = pathColor;
                passedColor.a = 0;
                return passedColor;
            }
            return initColor;
        }

        /// <summary>
        /// True when the sz by sz block whose top-left cell is (i, j) lies inside the grid and
        /// every cell in it belongs to regionId; with sz 0 the block is empty and any cell passes.
        /// </summary>
        private bool CheckAllIsland(int i, int j, int sz, int regionId)
        {
            for (int f = 0; f < sz; f++)
            {
                for (int g = 0; g < sz; g++)
                {
                    int ni = i + f;
                    int nj = j + g;

                    if (ni >= fieldHeight || nj >= fieldWidth || field[ni, nj] != regionId)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Finds where a region can fit a numCells square block, takes the midpoint of the range of
        /// top-left cells that fit, and chooses the fitting cell nearest it by row plus column
        /// distance, the first in row-major order on ties; if nothing fits it retries with a
        /// smaller block, so a region too narrow for 2 by 2 uses single cells.
        /// </summary>
        private Vector3 GetCenterPosition(int regionId, Vector2 sz, int numCells)
        {
            int startI = fieldHeight;
            int maxI = -1;
            int startJ = fieldWidth;
            int maxJ = -1;
            bool isAvailable = false;

            for (int i = 0; i < fieldHeight; i++)
            {
                for (int j = 0; j < fieldWidth; j++)
                {
                    if (CheckAllIsland(i, j, numCells, regionId))
                    {
                        startI = Math.Min(i, startI);
                        maxI = Math.Max(i, maxI);
                        startJ = Math.Min(j, startJ);
                        maxJ = Math.Max(j, maxJ);
                        isAvailable = true;
                    }
                }
            }

            if (!isAvailable)
            {
                return GetCenterPosition(regionId, sz, numCells - 1);
            }
            
            // Example: fitting top-left cells in rows 1 to 3 and columns 2 to 4 give midpoint (2,
            // 3); integer division rounds halves down.
            int midI = (startI + maxI) / 2;
            int midJ = (startJ + maxJ) / 2;
            int dist = -1;
            int argI = -1;
            int argJ = -1;
            for (int i = 0; i < fieldHeight; i++)
            {
                for (int j = 0; j < fieldWidth; j++)
                {
                    if (CheckAllIsland(i, j, numCells, regionId))
                    {
                        int val = Math.Abs(i - midI) + Math.Abs(j - midJ);
                        if (dist == -1 || dist > val)
                        {
                            dist = val;
                            argI = i;
                            argJ = j;
                        }
                    }
                }
            }
            
            // From the chosen panel's anchored position, the offset moves to the block's middle
            // and then back by half the sprite size. With sideLen 100, numCells 2 and sz 200 by
            // 200, x gains 100 then loses 100, and y loses 100, gains 50, then gains 100, ending
            // 50 above the panel's own position.
            Vector3 coordinate = panels[argI, argJ].GetComponent<RectTransform>().anchoredPosition;

            coordinate = new Vector3(coordinate.x + (sideLen * numCells / 2),
                coordinate.y - (sideLen * numCells / 2) + (sideLen / 2), -101);

            return new Vector3(coordinate.x - sz.x / 2, coordinate.y + sz.y / 2, -101);
        }
        /// <summary>
        /// Position of cell (i, j) worked out from panel (0, 0) and the cell size rather than from
        /// its own panel, so it also serves the out-of-grid indices -1, fieldHeight and fieldWidth
        /// used for the outer edges.
        /// </summary>
        private Vector3 GetCoordinate(int i, int j)
        {
            Vector3 currentPos = panels[0, 0].GetComponent<RectTransform>().anchoredPosition;

            return new Vector3(currentPos.x + sideLen * j, currentPos.y - sideLen * i, 0);
        }

        /// <summary>
        /// Draws one segment of length sideLen along the edge shared by two side-by-side cells.
        /// </summary>
        private void DrawBorderLine(int i1, int j1, int i2, int j2)
        {
            Vector3 cur1 = GetCoordinate(i1, j1);
            Vector3 cur2 = GetCoordinate(i2, j2);
            
            // left upper corner -> center
            Vector3 revision = new Vector3(-sideLen / 2, sideLen / 2, 0);

            // middle and border.
            Vector3 middle = (cur1 + cur2) / 2;
            // Half the step between the cells; swapping x and y turns a horizontal step into a
            // vertical one and back. Example with sideLen 100, cell (0,0) at (x,y) and (0,1) at
            // (x+100,y): middle (x+50,y), append (-50,0), rotated (0,-50), ends (x+50,y+50) and
            // (x+50,y-50), both then shifted by (50,-50) through revision.
            Vector3 appendVector = cur1 - middle;
            // perpendicular direction.
            Vector3 rotatedVector = new Vector3(appendVector.y, appendVector.x, 0);
            
            Vector3 leftBottomPosition = middle - rotatedVector;
            Vector3 rightUpPosition = middle + rotatedVector;


            GameObject line = Instantiate(lineObject);
            LineRenderer l = line.GetComponent<LineRenderer>();
            // Positions are read relative to the line itself, which is parented to the grid at
            // anchored (0, 0), the same frame the panel coordinates come from.
            l.useWorldSpace = false;

            l.startWidth = 0.1f;
            l.endWidth = 0.1f;
            line.transform.SetParent(panelGroup.transform, false);
            line.GetComponent<RectTransform>().anchoredPosition = new Vector3(0 , 0 , 0);
            l.SetPositions(new[]{leftBottomPosition - revision, rightUpPosition - revision});
            // borderLines is sized in DrawBorderLines to hold every edge of the grid.
            borderLines[numBorderLines++] = l;
        }

        
        private void DestroyAll()
        {
            // Nothing exists to clear before Load has created panelGroup.
            if(panelGroup == null)
            {
                return;
            }

            // Destroy takes effect only after the current frame, so the child count stays the same
            // while indexing through it.
            for(int i = 0; i < panelGroup.transform.childCount; i++)
            {
                GameObject go = panelGroup.transform.GetChild(i).gameObject;
                if(go != player && go != goalFlg)
                {
                    Destroy(go);
                }
            }

            // Dropping the arrays leaves the coroutines of the next LoadQuestion to build new
            // ones.
            if (panels != null) panels = null;
            if(borderLines != null) borderLines = null;
        }

        /// <summary>
        /// Draws a line on every edge between cells of different regions, including land against
        /// sea but not sea against sea, then along the outer rim wherever a land cell touches it;
        /// finally it records each panel's laid-out local position, which SinkIsland and
        /// RestorePosition use as the resting place.
        /// </summary>
        private IEnumerator DrawBorderLines()
        {
            yield return new WaitForEndOfFrame();
            // Upper bound on the edges: a 3 by 4 grid has 3*5 + 4*4 = 31 edges, and the array
            // holds 4*5*2 = 40.
            borderLines = new LineRenderer[(fieldHeight + 1) * (fieldWidth + 1) * 2];
            numBorderLines = 0;
            
            for (int i = 0; i < fieldHeight; i++)
            {
                for (int j = 0; j < fieldWidth; j++)
                {
                    for (int d = 0; d < 2; d++)
                    {
                        int ni = i + di[d];
                        int nj = j + dj[d];

                        Vector3 curPosition = panels[i, j].GetComponent<RectTransform>().anchoredPosition;
                        
                        if (ni >= fieldHeight || nj >= fieldWidth) continue;
                        // This test passes, and the pair is skipped, only when both cells are sea.
                        if ((field[i, j] == -1 || field[ni, nj] == -1) && (field[i, j] == -1 && field[ni, nj] == -1)) continue;
                        if (field[i, j] == field[ni, nj]) continue;

                        DrawBorderLine(i, j, ni, nj);
                    }
                }
            }

            for (int i = 0; i < fieldHeight; i++)
            {
                for (int j = 0; j < fieldWidth; j++)
                {
                    // Neighbour indices -1, fieldHeight and fieldWidth point just outside the
                    // grid, so GetCoordinate places the line on the outer edge.
                    if (i == 0 && field[i, j] != -1)
                    {
                        DrawBorderLine(i, j, -1, j);
                    }

                    if (i + 1 == fieldHeight && field[i, j] != -1)
                    {
                        DrawBorderLine(i, j, fieldHeight, j);
                    }
            
                    if (j == 0 && field[i, j] != -1)
                    {
                        DrawBorderLine(i, j, i, -1);
                    }
            
                    if (j + 1 == fieldWidth && field[i, j] != -1)
                    {
                        DrawBorderLine(i, j, i, fieldWidth);
                    }


                }
                
            }
            
            initialCoordinates = new Vector3[fieldHeight, fieldWidth];
            for (int i = 0; i < fieldHeight; i++)
            {
                for (int j = 0; j < fieldWidth; j++)
                {
                    initialCoordinates[i, j] = panels[i, j].transform.localPosition;
                }
            }
        }

        /// <summary>
        /// Sprites are two cells square, and each region's center is sought first for a 2 by 2
        /// block; the flag is placed on goalId's center, which needs the goal id to be below
        /// numRegions.
        /// </summary>
        private IEnumerator GetCenterPositions()
        {
            yield return new WaitForEndOfFrame();

            centerPosition = new Vector3[numRegions];
            Vector2 sz = new Vector2(sideLen * 2, sideLen * 2);
            for (int i = 0; i < numRegions; i++)
            {
                centerPosition[i] = GetCenterPosition(i, sz, 2);
            }
            
            player.GetComponent<RectTransform>().sizeDelta = sz;
            goalFlg.GetComponent<RectTransform>().sizeDelta = sz;
            goalFlg.GetComponent<RectTransform>().anchoredPosition = centerPosition[goalId];
                
        }
        
        /// <summary>
        /// Moves the player to the current region, resets every panel's color and blink, then
        /// blinks the cells of unvisited regions adjacent to the current one, which are the legal
        /// next moves.
        /// </summary>
        private IEnumerator MakeColoring()
        {
            yield return new WaitForEndOfFrame();
            
            int cur = path.Peek();

            player.GetComponent<RectTransform>().anchoredPosition = centerPosition[cur]; 
            for (int i = 0; i < fieldHeight; i++)
            {
                for (int j = 0; j < fieldWidth; j++)
                {
                    Image im = panels[i, j].GetComponent<Image>();
                    Color myColor = GetColor(i, j);
                    im.color = myColor;
                    // Each panel's earlier blink is stopped before deciding whether it blinks
                    // again, so highlights from the previous position are cleared.
                    panels[i, j].GetComponent<AroundTheWorldPanelController>().KillBlinking(myColor);
                
                    int my_region = field[i, j];
                    
                    if (my_region == -1 || usedRegion[my_region]) continue;
                    if (connected[my_region, cur])
                    {
                        panels[i, j].GetComponent<AroundTheWorldPanelController>().BlinkCell(myColor);
                    }
                }
            }
        }

        /// <summary>
        /// Pushing before recoloring matters: GetColor and MakeColoring treat the top of path as
        /// the current region.
        /// </summary>
        private void EnterRegion(int regionId)
        {
            path.Push(regionId);
            usedRegion[regionId] = true;
            StartCoroutine(MakeColoring());
        }
        
        /// <summary>
        /// Animates leaving region curId: its panels stop taking clicks, fade out and slide down by
        /// infY / 3 from their recorded positions, while the player slides linearly to nxtId's
        /// center; the coroutine returns after fadingTime, the length of both animations.
        /// </summary>
        private IEnumerator SinkIsland(int curId, int nxtId)
        {
            for (int i = 0; i < fieldHeight; i++)
            {
                for (int j = 0; j < fieldWidth; j++)
                {
                
                    if (field[i, j] == curId)
                    {
                        float y = panels[i,j].transform.localPosition.y;

                        Image im = panels[i, j].GetComponent<Image>();
                        im.raycastTarget = false;
                        CanvasGroup cg = im.GetComponent<CanvasGroup>();
                        
                       
                        seqs[i, j] = DOTween.Sequence();
                        
                        seqs[i, j].Append(cg.DOFade(0, fadingTime));
                        seqs[i,j].Join(panels[i,j].transform.DOLocalMoveY
                            (initialCoordinates[i,j].y - infY / 3, fadingTime, false));
                        
                        seqs[i,j].Play();
                    }
                }
            }

            Sequence seq = DOTween.Sequence();
            seq.Append(player.GetComponent<RectTransform>().DOAnchorPos(centerPosition[nxtId], fadingTime).SetEase(Ease.Linear));
            seq.Play();

            yield return new WaitForSeconds(fadingTime);
        }

        /// <summary>
        /// Undoes SinkIsland for one region: puts its panels back at their recorded positions and
        /// makes them clickable and fully visible.
        /// </summary>
        private void RestorePosition(int regionId)
        {
            for(int i = 0; i < fieldHeight; i++)
            {
                for(int j = 0; j < fieldWidth; j++)
                {
                    if (field[i, j] == regionId)
                    {
                        Vector3 curPosition = panels[i,j].transform.localPosition;
                        panels[i,j].transform.localPosition = initialCoordinates[i, j];

                        Image im = panels[i, j].GetComponent<Image>();
                        im.raycastTarget = true;
                        CanvasGroup cg = im.GetComponent<CanvasGroup>(); 
                        cg.alpha = 1;
                    }
                }
            }
            
        }

        public void OnClickBack()
        {
            // Ignored while a move is animating or when only the start region remains; the popped
            // region becomes unvisited, and the region now on top, sunk when it was left, is
            // restored.
            if (isSelecting) return;
            if (path.Count == 1) return;
            
            int cur = path.Pop();
            usedRegion[cur] = false;

            cur = path.Peek();
            
            RestorePosition(cur);
            
            StartCoroutine(MakeColoring());
        }
        
        /// <summary>
        /// True when every region other than goalId has been visited, the condition for entering
        /// the goal.
        /// </summary>
        private bool CheckEnded()
        {
            for (int i = 0; i < numRegions; i++)
            {
                if (i == goalId) continue;
                if (!usedRegion[i]) return false;
            }

            return true;
        }
        
        public IEnumerator OnSelectRegion(int regionId)
        {
            // Each rejection below (sea, already visited, not adjacent to the current region, or
            // the goal before all others are visited) clears isSelecting so the next click is
            // accepted.
            int cur = path.Peek();
            
            if (regionId == -1)
            {
                isSelecting = false;
                yield break;
            }
            if (usedRegion[regionId])
            {
                isSelecting = false;
                yield break;
            }
            
            if (!connected[cur, regionId])
            {
                isSelecting = false;
                yield break;
            }

            if (regionId == goalId && !CheckEnded())
            {
                isSelecting = false;
                yield break;
            }
            // Waits for the sink animation before updating path, so MakeColoring sees the move
            // only after the player has arrived.
            yield return StartCoroutine(SinkIsland(cur, regionId));
            
            EnterRegion(regionId);
            // After reaching the goal isSelecting stays true, so later clicks and OnClickBack are
            // ignored while the answer is submitted.
            if (regionId == goalId)
            {
                StartCoroutine(Correct());
            }
            else
            {
                isSelecting = false;
            }
            
        }

        /// <summary>
        /// Entry point from a panel click: the flag is set before any yield so a second click
        /// during the same move is turned away, and the region overload clears it when it finishes.
        /// </summary>
        public IEnumerator OnSelectRegion(int i, int j)
        {
            if (isSelecting) yield break;
            
            isSelecting = true; 
            int regionId = field[i, j];
            // Yielding the nested enumerator makes Unity run it to completion inside this
            // coroutine.
            yield return OnSelectRegion(regionId);
        }

        /// <summary>
        /// Reports the puzzle as solved through the base class.
        /// </summary>
        public IEnumerator Correct()
        {
            OnClickAnswer();
            yield return SubmitAnswer(true, null);
        }
    }
}
