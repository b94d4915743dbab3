/*
 * Runs a grid puzzle in which tapped empty cells become holes that link moles (code 1) to an exit
 * (code 2) in the top row. Load builds every cell object once, and each LoadQuestion reads a flat
 * board, picks the matching grid, resets the counters and wires tap handlers. Each cell's
 * GameObject name is its state ("masuObj", "mog" or "hole_tap"), and CheckAround, Check and
 * ShowAns all read it. After each tap, CheckAround redraws the road pieces and reruns the search
 * from the exit. When the last allowed hole is placed, ShowAns runs the final search, totals
 * IkariController's results and submits the answer.
 */
using System.Collections.Generic;
using System.Linq;   
using System.Collections;
using System;
using UnityEngine;
using UnityEngine.UI;


namespace Games.MoguraRescue
{
  //モグラレスキュー
  public class MoguraRescueController : IGameController
  {
    /// <summary>
    /// Grid containers for the board sizes: indices 0 to 3 hold the 3x3 to 6x6 boards, and
    /// ChangeBoard also switches off indices 4 and 5, so the array needs at least six entries.
    /// </summary>
    [SerializeField] private GameObject[] masuManager;
    [SerializeField] private GameObject prefab;
    [SerializeField] private Text countLabel;
    [SerializeField] private GameObject road_exit;
    [SerializeField] private GameObject road_exit_seikai;
    [SerializeField] private GameObject mog_exit;
    [SerializeField] private GameObject mog_exit_yorokobigumi;
    [SerializeField] private GameObject reaf_1;
    [SerializeField] private GameObject reaf_2;
    [SerializeField] private GameObject reaf_5;
    [SerializeField] private GameObject reaf_6;
    [SerializeField] private GameObject background_2; //2枚目のロープの背景

    private bool gameOver = false;
    /// <summary>
    /// The cell array of the active board, set by ChangeBoard. Cell i sits at row i /
    /// questionLevel, column i % questionLevel.
    /// </summary>
    private GameObject[] masuesCont;
    /// <summary>
    /// Board codes flattened row by row from the question, so an index here matches the same index
    /// in masuesCont and masuImg.
    /// </summary>
    private List<int> mog_pos = new List<int>();
    private int questionLevel;
    /// <summary>
    /// Holes the player has placed so far; OnClick keeps it between 0 and addNum.
    /// </summary>
    private int cntHole;
    /// <summary>
    /// Number of mole cells on the board, counted in LoadQuestion and used by ShowAns to judge the
    /// answer.
    /// </summary>
    private int startNum;
    /// <summary>
    /// Number of holes the player must place, read from the question's "count" entry.
    /// </summary>
    private int addNum;
    /// <summary>
    /// Set by Check on every cell the search reached and on every in-bounds neighbour of those
    /// cells, whether or not the neighbour is on the path; ShowAns passes it to IkariController.
    /// </summary>
    private bool[] holeFlag;
    private MasuImgController[] masuImg;

    /// <summary>
    /// Column of the exit cell, found by scanning only the first row for code 2.
    /// </summary>
    private int exit_index;
    /// <summary>
    /// Cell objects for each board size, filled once by MakeBoard; ChangeBoard points masuesCont at
    /// one of the 3x3 to 6x6 arrays.
    /// </summary>
    private GameObject[] masues3x3 = new GameObject[3 * 3];
    private GameObject[] masues4x4 = new GameObject[4 * 4];
    private GameObject[] masues5x5 = new GameObject[5 * 5];
    private GameObject[] masues6x6 = new GameObject[6 * 6];
    private GameObject[] masues7x7 = new GameObject[7 * 7];
    private GameObject[] masues8x8 = new GameObject[8 * 8];
    /// <summary>
    /// Working lists for the search: root is the starting frontier, and chain collects every
    /// connected cell found from the exit.
    /// </summary>
    private List<int> root = new List<int>();
    private List<int> chain = new List<int>();

    /// <summary>
    /// The cells must exist before any question loads, because LoadQuestion only reuses the objects
    /// MakeBoard created.
    /// </summary>
    public override void Load()
    {
      MakeBoard();
      base.Load();
    }

    /// <summary>
    /// Lays out the board for one question: it sizes and positions the exit art for the board size,
    /// tags each cell, draws the starting roads, then attaches tap handlers to the empty cells
    /// only.
    /// </summary>
    public override void LoadQuestion(Dictionary<string, object> question)
    {
      int road_ropeX = 0;
      // Parsed from the question's string form, so a non-numeric "count" throws here before any
      // layout change.
      addNum = int.Parse(question["count"].ToString());
      RectTransform roadExitRect = road_exit.GetComponent<RectTransform>();
      RectTransform roadExitSeikaiRect = road_exit_seikai.GetComponent<RectTransform>();
      RectTransform mogExitRect = mog_exit.GetComponent<RectTransform>();
      RectTransform mogExitYorokobigumiRect = mog_exit_yorokobigumi.GetComponent<RectTransform>();
      RectTransform reaf1Rect = reaf_1.GetComponent<RectTransform>();
      RectTransform reaf2Rect = reaf_2.GetComponent<RectTransform>();
      RectTransform reaf5Rect = reaf_5.GetComponent<RectTransform>();
      RectTransform reaf6Rect = reaf_6.GetComponent<RectTransform>();
      RectTransform background2Rect = background_2.GetComponent<RectTransform>();
      
      base.LoadQuestion(question);

      //盤面[3,3][4,4][5,5][6,6]
      var board = nextQuestion["board"] as List<object>;
      mog_pos.Clear();
      for(int i = 0; i < board.Count; i++){
        // Each board entry is one comma-separated row, for example "0,1,2" gives 0, 1, 2; the rows
        // are appended in order to form the flat grid.
        var values = Array.ConvertAll(board[i].ToString().Split(","[0]), int.Parse);
        for(int j = 0; j < values.Length; j++){
          mog_pos.Add(values[j]);
        }
      }
      // The cell count picks the board size, so 9 cells give a 3x3 board and 36 give 6x6. Any
      // other count matches no case and leaves questionLevel unchanged.
      switch(mog_pos.Count){
        case 3*3:
          questionLevel = 3;
          roadExitRect.sizeDelta = new Vector2(100, 80);
          roadExitSeikaiRect.sizeDelta = new Vector2(100, 80);
          mogExitRect.sizeDelta = new Vector2(346, 81);
          mogExitYorokobigumiRect.sizeDelta = new Vector2(400, 143);
          reaf1Rect.sizeDelta = new Vector2(100, 70);
          reaf2Rect.sizeDelta = new Vector2(100, 70);
          reaf5Rect.sizeDelta = new Vector2(100, 70);
          reaf6Rect.sizeDelta = new Vector2(100, 70);
          // Only the first row is scanned for the exit; its column sets exit_index and the
          // horizontal position shared by the exit road and exit mole art.
          for(int i = 0; i < questionLevel; i++)
          {
            if(Convert.ToInt16(mog_pos[i]) == 2)
            {
              exit_index = i;
              // The formula centres the exit over its column: on a 3x3 board, column 0 gives -270,
              // column 1 gives 0 and column 2 gives 270.
              road_ropeX = 270*(i-1);
            }
          }
          roadExitRect.anchoredPosition = new Vector2(road_ropeX, -254);
          roadExitSeikaiRect.anchoredPosition = new Vector2(road_ropeX, -254);
          mogExitRect.anchoredPosition = new Vector2(road_ropeX, 354);
          mogExitYorokobigumiRect.anchoredPosition = new Vector2(road_ropeX, 354);
          reaf1Rect.anchoredPosition = new Vector2(600, -65);
          reaf2Rect.anchoredPosition = new Vector2(440, -65);
          reaf5Rect.anchoredPosition = new Vector2(-530, -65);
          reaf6Rect.anchoredPosition = new Vector2(-690, -65);
          background2Rect.offsetMax = new Vector2(0, -95);
          break;
        case 4*4:
          questionLevel = 4;
          roadExitRect.sizeDelta = new Vector2(80, 50);
          roadExitSeikaiRect.sizeDelta = new Vector2(80, 50);
          mogExitRect.sizeDelta = new Vector2(346, 81);
          mogExitYorokobigumiRect.sizeDelta = new Vector2(344, 122);
          reaf1Rect.sizeDelta = new Vector2(100, 70);
          reaf2Rect.sizeDelta = new Vector2(100, 70);
          reaf5Rect.sizeDelta = new Vector2(100, 70);
          reaf6Rect.sizeDelta = new Vector2(100, 70);
          for(int i = 0; i < questionLevel; i++)
          {
            if(Convert.ToInt16(mog_pos[i]) == 2)
            {
              exit_index = i;
              // On a 4x4 board, column 0 gives -315 and column 3 gives 315, a step of 210 per
              // column.
              road_ropeX = 210*i-315;
            }
          }
          roadExitRect.anchoredPosition = new Vector2(road_ropeX, -242);
          roadExitSeikaiRect.anchoredPosition = new Vector2(road_ropeX, -242);
          mogExitRect.anchoredPosition = new Vector2(road_ropeX, 356);
          mogExitYorokobigumiRect.anchoredPosition = new Vector2(road_ropeX, 356);
          reaf1Rect.anchoredPosition = new Vector2(600, -65);
          reaf2Rect.anchoredPosition = new Vector2(440, -65);
          reaf5Rect.anchoredPosition = new Vector2(-530, -65);
          reaf6Rect.anchoredPosition = new Vector2(-690, -65);
          background2Rect.offsetMax = new Vector2(0, -95);
          break;
        case 5*5:
          questionLevel = 5;
          roadExitRect.sizeDelta = new Vector2(80, 31);
          roadExitSeikaiRect.sizeDelta = new Vector2(80, 31);
          mogExitRect.sizeDelta = new Vector2(250, 55);
          mogExitYorokobigumiRect.sizeDelta = new Vector2(324, 116);
          reaf1Rect.sizeDelta = new Vector2(70, 49);
          reaf2Rect.sizeDelta = new Vector2(70, 49);
          reaf5Rect.sizeDelta = new Vector2(70, 49);
          reaf6Rect.sizeDelta = new Vector2(70, 49);
          for(int i = 0; i < questionLevel; i++)
          {
            if(Convert.ToInt16(mog_pos[i]) == 2)
            {
              exit_index = i;
              // On a 5x5 board, columns 0 to 4 give -360 to 360 in steps of 180.
              road_ropeX = 180*(i-2);
            }
          }
          roadExitRect.anchoredPosition = new Vector2(road_ropeX, -189);
          roadExitSeikaiRect.anchoredPosition = new Vector2(road_ropeX, -189);
          mogExitRect.anchoredPosition = new Vector2(road_ropeX, 388);
          mogExitYorokobigumiRect.anchoredPosition = new Vector2(road_ropeX, 388);
          reaf1Rect.anchoredPosition = new Vector2(600, -29);
          reaf2Rect.anchoredPosition = new Vector2(460, -29);
          reaf5Rect.anchoredPosition = new Vector2(-510, -29);
          reaf6Rect.anchoredPosition = new Vector2(-650, -29);
          background2Rect.offsetMax = new Vector2(0, -50);
          break;
        case 6*6:
          questionLevel = 6;
          roadExitRect.sizeDelta = new Vector2(70, 33);
          roadExitSeikaiRect.sizeDelta = new Vector2(70, 33);
          mogExitRect.sizeDelta = new Vector2(238, 56);
          mogExitYorokobigumiRect.sizeDelta = new Vector2(279, 100);
          reaf1Rect.sizeDelta = new Vector2(70, 49);
          reaf2Rect.sizeDelta = new Vector2(70, 49);
          reaf5Rect.sizeDelta = new Vector2(70, 49);
          reaf6Rect.sizeDelta = new Vector2(70, 49);
          for(int i = 0; i < questionLevel; i++)
          {
            if(Convert.ToInt16(mog_pos[i]) == 2)
            {
              exit_index = i;
              // On a 6x6 board, columns 0 to 5 give -370 to 370 in steps of 148.
              road_ropeX = 148*i-370;
            }
          }
          roadExitRect.anchoredPosition = new Vector2(road_ropeX, -189);
          roadExitSeikaiRect.anchoredPosition = new Vector2(road_ropeX, -189);
          mogExitRect.anchoredPosition = new Vector2(road_ropeX, 388);
          mogExitYorokobigumiRect.anchoredPosition = new Vector2(road_ropeX, 388);
          reaf1Rect.anchoredPosition = new Vector2(600, -29);
          reaf2Rect.anchoredPosition = new Vector2(460, -29);
          reaf5Rect.anchoredPosition = new Vector2(-510, -29);
          reaf6Rect.anchoredPosition = new Vector2(-650, -29);
          background2Rect.offsetMax = new Vector2(0, -50);
          break;
        default:
          break;
      }
      // masuesCont must point at the new board before the loops below index it by questionLevel.
      ChangeBoard(questionLevel);
      road_exit.SetActive(true);
      road_exit_seikai.SetActive(false);
      mog_exit.SetActive(true);
      mog_exit_yorokobigumi.SetActive(false);

      // Clears the per-question counters; startNum is counted again in the next loop.
      cntHole = 0;
      startNum = 0;
      masuImg = new MasuImgController[questionLevel*questionLevel];
      countLabel.text = addNum.ToString();
      holeFlag = new bool[questionLevel*questionLevel];
      for(int i = 0; i < (questionLevel*questionLevel); i++)
      {
        holeFlag[i] = false;
      }

      //マスの初期化
      for(int i = 0; i < masuesCont.Length; i++)
      {
        masuImg[i] = masuesCont[i].GetComponent<MasuImgController>();
        masuesCont[i].name = "masuObj";
        masuImg[i].road_tate.GetComponent<Canvas>().overrideSorting = true;
        masuImg[i].road_yoko.GetComponent<Canvas>().overrideSorting = true;
        masuImg[i].road_seikai_tate.GetComponent<Canvas>().overrideSorting = true;
        masuImg[i].road_seikai_yoko.GetComponent<Canvas>().overrideSorting = true;
      }
      // Cells are tagged in index order, so each mole or exit links only to neighbours already
      // tagged (above and to the left). Each link is still drawn once, when its second cell is
      // reached.
      for(int i = 0; i < masuesCont.Length; i++)
      {
        if(Convert.ToInt16(mog_pos[i]) == 1)
        {
          startNum++;
          masuesCont[i].name = "mog";
          CheckAround(i, false);
        }
        if(Convert.ToInt16(mog_pos[i]) == 2)
        {
          masuesCont[i].name = "hole_tap";
          CheckAround(i, false);
        }
        // InitImg receives the cell index, the board size and the raw board code.
        masuImg[i].InitImg(i, questionLevel, Convert.ToInt16(mog_pos[i]));
      }
      root.Clear();
      chain.Clear();
      if(masuesCont[exit_index].name == "mog")
      {
        root.Add(exit_index);
        chain.Add(exit_index);
        holeFlag[exit_index] = true;
        chain = Check(root, chain);
      }

      // Listeners are cleared on every cell first because the cell objects are reused across
      // questions. Only cells still tagged "masuObj" get a handler, so taps on moles and on the
      // exit never reach OnClick.
      for(int i = 0; i < masuesCont.Length; i++)
      {
        Button btn = masuesCont[i].GetComponent<Button>();
        btn.enabled = true;
        btn.onClick.RemoveAllListeners();
        if (masuesCont[i].name == "masuObj")
        {
          // Copying i into a local gives each lambda its own index instead of the shared loop
          // variable.
          int index = i;
          masuesCont[index].GetComponent<Button>().onClick.RemoveAllListeners();
          masuesCont[index].GetComponent<Button>().onClick.AddListener(() =>
          {
            OnClick(index);
          });
        }
      }
      // Stopping the idle animation before starting it keeps a single instance running when
      // questions load one after another.
      StopCoroutine("KomattaAnimation");
      StartCoroutine("KomattaAnimation");
    }

    /// <summary>
    /// A tap either places a hole, if the cell shows its empty-hole image and holes remain, or
    /// removes a hole the player placed earlier. Both paths update the remaining count and redraw
    /// the roads around the cell.
    /// </summary>
    public void OnClick(int touchIndex)
    {
      StopCoroutine("KomattaAnimation");
      // The label shows holes left: with addNum 3, after two holes it reads 1.
      if (masuImg[touchIndex].hole_off.activeSelf == true && cntHole < addNum)
      {
        masuesCont[touchIndex].name = "hole_tap";
        masuImg[touchIndex].HoleTapActive(true);
        cntHole++;
        countLabel.text = (addNum-cntHole).ToString();
        CheckAround(touchIndex, true);

        StartCoroutine("OdorokiAnimation", true);

        if(addNum == cntHole)//穴が指定数だけ入力されたらボタン無効 & 正誤判定
        {
          // Stops the surprise coroutine just started, right after its first step, so it neither
          // reverts the faces nor restarts the idle loop once the answer is being judged.
          StopCoroutine("OdorokiAnimation");
          for(int i = 0; i < mog_pos.Count; i++)
          {
            // Disabling every button here is what ends input for the question; the next
            // LoadQuestion turns the buttons back on.
            Button btn = masuesCont[i].GetComponent<Button>();
            btn.enabled = false;
          }
          OnClickAnswer();
          StartCoroutine("ShowAns");
        }
      }
      else if (masuesCont[touchIndex].name == "hole_tap" && cntHole != 0)
      {
        // Removing a hole retags the cell "masuObj", so CheckAround takes its removal branch and
        // hides the road pieces around this cell.
        masuImg[touchIndex].HoleTapActive(false);
        masuesCont[touchIndex].name = "masuObj";
        cntHole--;
        countLabel.text = (addNum-cntHole).ToString();
        CheckAround(touchIndex, true);

        StartCoroutine("OdorokiAnimation", false);
      }
    }

    /// <summary>
    /// With add set, every mole is shown surprised for 0.6 seconds. Moles that were not already
    /// surprised are then returned to their idle face. Moles that ControlMogImg marked as connected
    /// stay surprised, because they were not flagged.
    /// </summary>
    private IEnumerator OdorokiAnimation(bool add)
    {
      //タップ時に1つでもモグラが外に出るならオンに
      bool[] komatta_flag = new bool[mog_pos.Count];
      for(int i = 0; i < mog_pos.Count; i++)
      {
        komatta_flag[i] = false;
        if(add)
        {
          if(Convert.ToInt16(mog_pos[i]) == 1)
          {
            if(!masuImg[i].odoroki.activeSelf){  komatta_flag[i] = true; }//穴に入っているモグラがびっくりしている状態でないならば感情をびっくり状態に
            masuImg[i].komatta_1.SetActive(false);
            masuImg[i].komatta_2.SetActive(false);
            masuImg[i].odoroki.SetActive(true);
          }
        }
      }
      // Removing a hole skips the wait; nothing was flagged, so the coroutine goes straight to
      // restarting the idle loop.
      if(add) yield return new WaitForSeconds(0.6f);
      for(int i = 0; i < mog_pos.Count; i++)//もぐらたちを元の感情状態に戻す
      {
        if(komatta_flag[i])
        {
          masuImg[i].komatta_1.SetActive(true);
          masuImg[i].odoroki.SetActive(false);
        }
      }
      // Restarts the idle animation that OnClick stopped at the start of the tap.
      StartCoroutine("KomattaAnimation");
    }

    /// <summary>
    /// Repeats the search from the exit, clears the surprised face on every mole, then sets it
    /// again only on moles in the resulting chain. Moles linked to the exit therefore look
    /// surprised, and all others fall back to idle.
    /// </summary>
    public void ControlMogImg()
    {
      root.Clear();
      chain.Clear();
      // exit_index always points at a code-2 cell when an exit was found in the first row, so the
      // search normally runs.
      if(mog_pos[exit_index] == 1 || mog_pos[exit_index] == 2)
      {
        root.Add(exit_index);
        chain.Add(exit_index);
        holeFlag[exit_index] = true;
        chain = Check(root, chain);
      }

      for(int i = 0; i < mog_pos.Count; i++)
      {
        if(Convert.ToInt16(mog_pos[i])==1){  masuImg[i].OdorokiController(false);  }
      }

      for(int i = 0; i < chain.Count; i++)//テキストが外に出ているもぐらを感情をびっくり状態に
      {
        if( Convert.ToInt16(mog_pos[chain[i]])== 1){  masuImg[chain[i]].OdorokiController(true);   }
      }
    }

    /// <summary>
    /// Redraws the road pieces between a cell and its four neighbours. Each cell owns the vertical
    /// piece (road_tate) to the cell below it and the horizontal piece (road_yoko) to the cell on
    /// its right. So for the upper and left neighbours, the neighbour's piece is changed.
    /// </summary>
    public void CheckAround(int touchIndex, bool around)//masuesCont の隣接する マス をチェック
    {
      string touchTag = masuesCont[touchIndex].name;

      // A plain cell checked as a neighbour has no roads of its own to draw, so the call ends at
      // once.
      if(touchTag == "masuObj" && around == false) return;

      //上のチェック
      if(touchIndex > (questionLevel-1))
      {
        // The cell above is touchIndex - questionLevel; for example, on 4x4, cell 6 has cell 2
        // above it. The vertical piece between them belongs to the upper cell.
        int index = touchIndex - (questionLevel);
        string tag = masuesCont[index].name;

        if(touchTag == "masuObj")//パスが消えたとき
        {
          // A removed hole hides the link whatever the neighbour is. A placed hole or mole shows
          // it only when the neighbour is a mole or hole; it never hides an existing link.
          masuImg[index].road_tate.SetActive(false);
        }
        else if(tag == "mog" || tag == "hole_tap")
        {
          masuImg[index].road_tate.SetActive(true);
        }
        // The mole faces are refreshed after each direction, so they track the road state as it
        // changes.
        ControlMogImg();
        // With around set, the neighbour is rechecked on its own so its links to its other
        // neighbours are applied again. Passing false stops the recursion after one level.
        if(around) CheckAround(index, false);
      }
      //下のチェック
      if(touchIndex < questionLevel*(questionLevel-1))
      {
        // The bottom row holds indices questionLevel*(questionLevel-1) and above, for example 12
        // to 15 on 4x4; those cells have no cell below.
        int index = touchIndex + (questionLevel);
        string tag = masuesCont[index].name;

        if(touchTag == "masuObj")//パスが消えたとき
        {
          masuImg[touchIndex].road_tate.SetActive(false);
        } 
        else if(tag == "mog" || tag == "hole_tap")
        {
          masuImg[touchIndex].road_tate.SetActive(true);
        }
        ControlMogImg();
        if(around) CheckAround(index, false);
      }
      //右のチェック
      if(touchIndex % questionLevel != (questionLevel-1))
      {
        // A cell in the last column (index % questionLevel == questionLevel-1) has no right
        // neighbour, so no index wraps into the next row.
        int index = touchIndex + 1;
        string tag = masuesCont[index].name;

        if(touchTag == "masuObj")//パスが消えたとき
        {
          masuImg[touchIndex].road_yoko.SetActive(false);
        }
        else if(tag == "mog" || tag == "hole_tap")
        {
          masuImg[touchIndex].road_yoko.SetActive(true);
        }
        ControlMogImg();
        if(around) CheckAround(index, false);
      }
      //左のチェック
      if(touchIndex % questionLevel != 0)
      {
        // The left neighbour owns the horizontal piece between the two cells, so its road_yoko is
        // the one toggled.
        int index = touchIndex - 1;
        string tag = masuesCont[index].name;

        if(touchTag == "masuObj")//パスが消えたとき
        {
          masuImg[index].road_yoko.SetActive(false);
        }
        else if(tag == "mog" || tag == "hole_tap")
        {
          masuImg[index].road_yoko.SetActive(true);
        }
        ControlMogImg();
        if(around) CheckAround(index, false);
      }
    }

    /// <summary>
    /// Builds every board once: it makes size*size copies of the prefab under each grid container
    /// and sizes each cell's road images. The lookup tables are indexed by board order, so index 1
    /// means the 4x4 board.
    /// </summary>
    public void MakeBoard()
    {
      int[] i_tMake = new int[4]{3, 4, 5, 6};
      float masu_size;
      int[] yokoW = new int[4]{100, 90, 80, 70};//生成時に設定している道の大きさ
      int[] yokoH = new int[4]{93, 73, 63, 54};
      int[] tateW = new int[4]{70, 71, 60, 60};
      int[] tateH = new int[4]{70, 58, 48, 43};
      // Example for the 4x4 board (i = 1): road_yoko gets 71x58 from tateW/tateH, and road_tate
      // gets 90x73 from yokoW/yokoH.
      for (int i = 0; i < i_tMake.Length; i++)
      {
        if(i_tMake[i]==3)
        {
          for(int x = 0; x < i_tMake[i]*i_tMake[i]; x++)
          {
            masues3x3[x] = Instantiate(prefab);
            masues3x3[x].transform.SetParent(masuManager[0].transform, false);
          }
          masu_size = masuManager[0].GetComponent<GridLayoutGroup>().cellSize.x;

          for (int j = 0; j < i_tMake[i]*i_tMake[i]; j++)
          {
            GameObject road_yoko = masues3x3[j].GetComponent<MasuImgController>().road_yoko;
            GameObject road_tate = masues3x3[j].GetComponent<MasuImgController>().road_tate;
            // On the 3x3 board, road_yoko is fixed at 70x70 rather than taken from the tables, and
            // road_tate is shifted down by 2.
            road_yoko.GetComponent<RectTransform>().sizeDelta = new Vector2(70, 70);
            road_tate.GetComponent<RectTransform>().sizeDelta = new Vector2(yokoW[i], yokoH[i]);
            road_tate.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -2);

            GameObject road_seikai_yoko = masues3x3[j].GetComponent<MasuImgController>().road_seikai_yoko;
            GameObject road_seikai_tate = masues3x3[j].GetComponent<MasuImgController>().road_seikai_tate;
            road_seikai_yoko.GetComponent<RectTransform>().sizeDelta = new Vector2(tateW[i], tateH[i]);
            road_seikai_tate.GetComponent<RectTransform>().sizeDelta = new Vector2(yokoW[i], yokoH[i]);
            road_seikai_tate.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -2);

            RectTransform rect_default_yoko = masues3x3[j].GetComponent<MasuImgController>().road_default_yoko.GetComponent<RectTransform>();
            RectTransform rect_default_tate = masues3x3[j].GetComponent<MasuImgController>().road_default_tate.GetComponent<RectTransform>();
            // Default road images span the full cell width read from the grid's cellSize, with a
            // thickness of 50.
            rect_default_yoko.sizeDelta = new Vector2(masu_size, 50);
            rect_default_tate.sizeDelta = new Vector2(50, masu_size);
          }
        }
        else if(i_tMake[i]==4)
        {
          for(int x = 0; x < i_tMake[i]*i_tMake[i]; x++)
          {
            masues4x4[x] = Instantiate(prefab);
            masues4x4[x].transform.SetParent(masuManager[1].transform, false);
          }
          masu_size = masuManager[1].GetComponent<GridLayoutGroup>().cellSize.x;

          for (int j = 0; j < i_tMake[i]*i_tMake[i]; j++)
          {
            GameObject road_yoko = masues4x4[j].GetComponent<MasuImgController>().road_yoko;
            GameObject road_tate = masues4x4[j].GetComponent<MasuImgController>().road_tate;
            road_yoko.GetComponent<RectTransform>().sizeDelta = new Vector2(tateW[i], tateH[i]);
            road_tate.GetComponent<RectTransform>().sizeDelta = new Vector2(yokoW[i], yokoH[i]);
            road_tate.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);

            GameObject road_seikai_yoko = masues4x4[j].GetComponent<MasuImgController>().road_seikai_yoko;
            GameObject road_seikai_tate = masues4x4[j].GetComponent<MasuImgController>().road_seikai_tate;
            road_seikai_yoko.GetComponent<RectTransform>().sizeDelta = new Vector2(tateW[i], tateH[i]);
            road_seikai_tate.GetComponent<RectTransform>().sizeDelta = new Vector2(yokoW[i], yokoH[i]);
            road_seikai_tate.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);

            RectTransform rect_default_yoko = masues4x4[j].GetComponent<MasuImgController>().road_default_yoko.GetComponent<RectTransform>();
            RectTransform rect_default_tate = masues4x4[j].GetComponent<MasuImgController>().road_default_tate.GetComponent<RectTransform>();
            rect_default_yoko.sizeDelta = new Vector2(masu_size, 50);
            rect_default_tate.sizeDelta = new Vector2(50, masu_size);
          }
        }
        else if(i_tMake[i]==5)
        {
          for(int x = 0; x < i_tMake[i]*i_tMake[i]; x++)
          {
            masues5x5[x] = Instantiate(prefab);
            masues5x5[x].transform.SetParent(masuManager[2].transform, false);
          }
          masu_size = masuManager[2].GetComponent<GridLayoutGroup>().cellSize.x;

          for (int j = 0; j < i_tMake[i]*i_tMake[i]; j++)
          {
            GameObject road_yoko = masues5x5[j].GetComponent<MasuImgController>().road_yoko;
            GameObject road_tate = masues5x5[j].GetComponent<MasuImgController>().road_tate;
            road_yoko.GetComponent<RectTransform>().sizeDelta = new Vector2(tateW[i], tateH[i]);
            road_tate.GetComponent<RectTransform>().sizeDelta = new Vector2(yokoW[i], yokoH[i]);
            road_tate.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);

            GameObject road_seikai_yoko = masues5x5[j].GetComponent<MasuImgController>().road_seikai_yoko;
            GameObject road_seikai_tate = masues5x5[j].GetComponent<MasuImgController>().road_seikai_tate;
            road_seikai_yoko.GetComponent<RectTransform>().sizeDelta = new Vector2(tateW[i], tateH[i]);
            road_seikai_tate.GetComponent<RectTransform>().sizeDelta = new Vector2(yokoW[i], yokoH[i]);
            road_seikai_tate.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);

            RectTransform rect_default_yoko = masues5x5[j].GetComponent<MasuImgController>().road_default_yoko.GetComponent<RectTransform>();
            RectTransform rect_default_tate = masues5x5[j].GetComponent<MasuImgController>().road_default_tate.GetComponent<RectTransform>();
            rect_default_yoko.sizeDelta = new Vector2(masu_size, 50);
            rect_default_tate.sizeDelta = new Vector2(50, masu_size);
          }
        }
        else if(i_tMake[i]==6)
        {
          for(int x = 0; x < i_tMake[i]*i_tMake[i]; x++)
          {
            masues6x6[x] = Instantiate(prefab);
            masues6x6[x].transform.SetParent(masuManager[3].transform, false);
          }
          masu_size = masuManager[3].GetComponent<GridLayoutGroup>().cellSize.x;

          for (int j = 0; j < i_tMake[i]*i_tMake[i]; j++)
          {
            GameObject road_yoko = masues6x6[j].GetComponent<MasuImgController>().road_yoko;
            GameObject road_tate = masues6x6[j].GetComponent<MasuImgController>().road_tate;
            road_yoko.GetComponent<RectTransform>().sizeDelta = new Vector2(tateW[i], tateH[i]);
            road_tate.GetComponent<RectTransform>().sizeDelta = new Vector2(yokoW[i], yokoH[i]);
            road_tate.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);

            GameObject road_seikai_yoko = masues6x6[j].GetComponent<MasuImgController>().road_seikai_yoko;
            GameObject road_seikai_tate = masues6x6[j].GetComponent<MasuImgController>().road_seikai_tate;
            road_seikai_yoko.GetComponent<RectTransform>().sizeDelta = new Vector2(tateW[i], tateH[i]);
            road_seikai_tate.GetComponent<RectTransform>().sizeDelta = new Vector2(yokoW[i], yokoH[i]);
            road_seikai_tate.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);

            RectTransform rect_default_yoko = masues6x6[j].GetComponent<MasuImgController>().road_default_yoko.GetComponent<RectTransform>();
            RectTransform rect_default_tate = masues6x6[j].GetComponent<MasuImgController>().road_default_tate.GetComponent<RectTransform>();
            // The 6x6 board uses a thinner default road of 40.
            rect_default_yoko.sizeDelta = new Vector2(masu_size, 40);
            rect_default_tate.sizeDelta = new Vector2(40, masu_size);
          }
        }
      }
    }

    public void ChangeBoard(int level)//使用するマス目（Grid Layout Group）を切り替え
    {
      // All containers are hidden first, so only the one for the requested size stays visible; a
      // size outside 3 to 6 leaves masuesCont unchanged.
      masuManager[0].SetActive(false);
      masuManager[1].SetActive(false);
      masuManager[2].SetActive(false);
      masuManager[3].SetActive(false);
      masuManager[4].SetActive(false);
      masuManager[5].SetActive(false);
      if(level == 3)
      {
        masuesCont = masues3x3;
        masuManager[0].SetActive(true);
      }
      else if(level == 4)
      {
        masuesCont = masues4x4;
        masuManager[1].SetActive(true);
      }
      else if(level == 5)
      {
        masuesCont = masues5x5;
        masuManager[2].SetActive(true);
      }
      else if(level == 6)
      {
        masuesCont = masues6x6;
        masuManager[3].SetActive(true);
      }
    }

    /// <summary>
    /// Linear membership test used to keep the search from adding a cell to the chain twice.
    /// </summary>
    public bool SearchNode(int index, List<int> a)
    {
      for (int i = 0; i < a.Count; i++)
      {
        if (index == a[i])
        {
          return true;
        }
      }
      return false;
    }

    //ノード探索（幅優先探索）
    public List<int> Check(List<int> root, List<int> chain)
    {
      // An empty frontier ends the recursion; chain is both changed in place and returned.
      if(root.Count == 0) return chain;

      // s collects cells newly found from this frontier. They are added to chain at once, so a
      // cell joins chain only once and the recursion ends.
      List<int> s = new List<int>();
      for (int i = 0; i < root.Count; i++)
      {
        //上
        if (root[i] > (questionLevel-1))
        {
          int node = root[i]-questionLevel;
          if (SearchNode(node, chain) == false)
          {
            string tag = masuesCont[node].name;
            if(tag == "mog" || tag == "hole_tap")
            {
              chain.Add(node);
              s.Add(node);
            }
          }
          // The flag is set even when the neighbour is not a mole or hole, so holeFlag covers the
          // connected cells plus their whole border. Example on 3x3 with the exit at 1 and a mole
          // at 4: cells 0, 1, 2, 4, 3, 5 and 7 are flagged, and chain is [1, 4].
          holeFlag[node] = true;
        }
        //下
        if (root[i] < questionLevel*(questionLevel-1))
        {
          int node = root[i]+questionLevel;
          if (SearchNode(node, chain) == false)
          {
            string tag = masuesCont[node].name;
            if(tag == "mog" || tag == "hole_tap")
            {
              chain.Add(node);
              s.Add(node);
            }
          }
          holeFlag[node] = true;
        }
        //右
        if (root[i] % questionLevel != (questionLevel-1))
        {
          int node = root[i]+1;
          if (SearchNode(node, chain) == false)
          {
            string tag = masuesCont[node].name;
            if(tag == "mog" || tag == "hole_tap")
            {
              chain.Add(node);
              s.Add(node);
            }
          }
          holeFlag[node] = true;
        }
        //左
        if (root[i] % questionLevel != 0)
        {
          int node = root[i]-1;
          if (SearchNode(node, chain) == false)
          {
            string tag = masuesCont[node].name;
            if(tag == "mog" || tag == "hole_tap")
            {
              chain.Add(node);
              s.Add(node);
            }
          }
          holeFlag[node] = true;
        }
        // This call runs after each root, with the neighbours found so far. Its return value can
        // be ignored because it adds to the same chain list.
        Check(s, chain);
      }
      return chain;
    }

    /// <summary>
    /// Runs the final search from the exit on cleared flags, shows the road along every connected
    /// cell, and sums IkariController over all cells. It then switches the exit art to its end
    /// state, plays the end animations and submits the result.
    /// </summary>
    private IEnumerator ShowAns()
    {
      // holeFlag is cleared because earlier searches during play left flags on cells that may no
      // longer be connected.
      for(int i = 0; i < questionLevel*questionLevel; i++)
      {
        holeFlag[i] = false;
      }
      root.Clear();
      chain.Clear();
      if(masuesCont[exit_index].name == "mog" || masuesCont[exit_index].name == "hole_tap")
      {
        root.Add(exit_index);
        chain.Add(exit_index);
        holeFlag[exit_index] = true;
        chain = Check(root, chain);
      }
      // Sum of IkariController's return values over all cells.
      int ikari_mog = 0;
      for(int i = 0; i < chain.Count; i++)
      {
        masuImg[chain[i]].ShowRoad(Convert.ToInt16(mog_pos[chain[i]]));
      }  
      for(int i = 0; i < (questionLevel*questionLevel); i++)//怒ったもぐらと正解のロープの初期化
      {
        ikari_mog += masuImg[i].IkariController(Convert.ToInt16(mog_pos[i]), holeFlag[i]);
      }
      
      road_exit.SetActive(false);
      road_exit_seikai.SetActive(true);
      mog_exit.SetActive(false);
      mog_exit_yorokobigumi.SetActive(true);
      StartCoroutine("IkariAnimation");
      StartCoroutine("YorokobiAnimation");
      yield return new WaitForSeconds(0.4f);
      // The comparison holds only when the summed value is zero, so any nonzero sum submits a
      // wrong answer.
      yield return SubmitAnswer(startNum == (startNum-ikari_mog));
      // Both end loops run until SubmitAnswer finishes, then are stopped here.
      StopCoroutine("IkariAnimation");
      StopCoroutine("YorokobiAnimation");
    }

    /// <summary>
    /// Moves the end-state exit mole 20 units down and back every 0.2 seconds, around the position
    /// it had when the coroutine started. LoadQuestion sets that position again for each question,
    /// so stopping it mid-bounce does not carry an offset forward.
    /// </summary>
    private IEnumerator YorokobiAnimation()
    {
      RectTransform mog_y = mog_exit_yorokobigumi.GetComponent<RectTransform>();
      Vector2 yorokobi_pos = mog_y.anchoredPosition;
      while(true)
      {
        // Comparing with the start position picks the direction: at rest it moves down, otherwise
        // it returns.
        if(mog_y.anchoredPosition == yorokobi_pos)
        {
          mog_y.anchoredPosition = new Vector2(yorokobi_pos.x, yorokobi_pos.y-20);
        }
        else mog_y.anchoredPosition = new Vector2(yorokobi_pos.x, yorokobi_pos.y);
        yield return new WaitForSeconds(0.2f);
      }
    }

    /// <summary>
    /// Switches every cell between its two angry images every 0.6 seconds; a cell with neither
    /// image active is left alone.
    /// </summary>
    private IEnumerator IkariAnimation()
    {
      while(true)
      {
        for(int i = 0; i < mog_pos.Count; i++)
        {
          if(masuImg[i].ikari_1.activeSelf)
          {
            masuImg[i].ikari_1.SetActive(false);
            masuImg[i].ikari_2.SetActive(true);
          }
          else if(masuImg[i].ikari_2.activeSelf)
          {
            masuImg[i].ikari_1.SetActive(true);
            masuImg[i].ikari_2.SetActive(false);
          }
        }
        yield return new WaitForSeconds(0.6f);
      }
    }

    /// <summary>
    /// Idle loop that swaps each mole between its two worried images every 0.6 seconds.
    /// </summary>
    private IEnumerator KomattaAnimation()
    {
      while(true)
      {
        for (int i = 0; i < (questionLevel*questionLevel); i++)
        {
          // Surprised moles are skipped, so this loop does not override the face set by
          // ControlMogImg or OdorokiAnimation.
          if(Convert.ToInt16(mog_pos[i]) == 1 && !masuImg[i].odoroki.activeSelf)
          {
            if(masuImg[i].komatta_1.activeSelf)
            {
              masuImg[i].komatta_1.SetActive(false);
              masuImg[i].komatta_2.SetActive(true);
            }
            else if(masuImg[i].komatta_2.activeSelf)
            {
              masuImg[i].komatta_2.SetActive(false);
              masuImg[i].komatta_1.SetActive(true);
            }
          }
        }
        yield return new WaitForSeconds(0.6f);
      }
    }
  }
}
