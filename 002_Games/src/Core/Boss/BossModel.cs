/*
 * Runs the client side of a boss battle over the shared BattleSocket. Start registers handlers for
 * server messages by name, and each handler updates local state or starts a BossView coroutine.
 * StartTimer is the per-frame loop: it counts playtime down, fills a boss attack meter and sends
 * "boss_attack" when the meter reaches 20, while "teamdamage" resets the meter and re-arms
 * sending. Bots each send one "auto_attack" after their own delay. ShowBossAttack,
 * ShowPlayerAttacks and FinishTutorial switch the isTutorial and showingTutorial flags, which
 * freeze the loop or stop the countdown; Start must run first because it sets battleSocket.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Monster.Utils;

namespace Core.Boss {

  /// <summary>
  /// One bot: its id, the attack number it reports, and the delay in seconds before it sends its
  /// auto attack.
  /// </summary>
  public struct AutoPlayer {
    public int id;
    public int attackNum;
    public float answerTime;

    public AutoPlayer(int id, int attackNum, float answerTime) {
      this.id = id;
      this.attackNum = attackNum;
      this.answerTime = answerTime;
    }
  }

  public class BossModel : GameModel {

    public delegate IEnumerator OnStartGame();
    public event OnStartGame StartGame;

    public BossView view;

    /// <summary>
    /// Bots read from the "go" message; StartTimer launches them outside the tutorial, and
    /// ShowPlayerAttacks plays them in sequence.
    /// </summary>
    List<AutoPlayer> firstBots = new List<AutoPlayer>();
    /// <summary>
    /// Bots announced while showingTutorial is set, held back until FinishTutorial launches them.
    /// </summary>
    List<AutoPlayer> tutorialBots = new List<AutoPlayer>();

    /// <summary>
    /// The boss meter rises by one unit every bossAtkTime seconds; with bossAtkTime 3, going from 0
    /// to 20 takes 60 s.
    /// </summary>
    protected float bossAttack;
    protected float bossAtkTime;
    private BattleSocket battleSocket;
    private OnTimesUp onTimesUp;
    private OnTimeUpdate onTimeUpdate;
    private int bossAttackNum;
    private bool pause;
    private bool isTutorial;
    private bool showingTutorial;
    /// <summary>
    /// Keeps boss_attack to one send per meter fill until the next "teamdamage" re-arms it.
    /// </summary>
    private bool toSendBossAttack = true;
    /// <summary>
    /// Holds the normal bossAtkTime while the tutorial uses its faster value.
    /// </summary>
    private float tutorialBossAttack = 3.0f;

    public virtual void Start() {
      battleSocket = Singleton<BattleSocket>.Instance;
      battleSocket.OnErrorEvent = OnError;
      battleSocket.OnRecoverEvent = OnRecover;
      battleSocket.AddOnRecMsg("go", OnStart);
      battleSocket.AddOnRecMsg("timeup", OnTimesUp);
      battleSocket.AddOnRecMsg("damage", OnDamage);
      battleSocket.AddOnRecMsg("saveattack", OnSaveAttack);
      battleSocket.AddOnRecMsg("resetattack", OnResetAttack);
      battleSocket.AddOnRecMsg("teamdamage", OnTeamDamage);
      battleSocket.AddOnRecMsg("teamdead", OnTeamDead);
      battleSocket.AddOnRecMsg("pauseupdate", OnPauseUpdate);
      battleSocket.AddOnRecMsg("attacktime", AttackTick);
      battleSocket.AddOnRecMsg("return_from_quit", Recover);
      battleSocket.AddOnRecMsg("start_auto_attack", AddAutoAttacks);
      battleSocket.AddOnTimeUpdate(UpdateTime);
    }
    /// <summary>
    /// The loop stays idle until Recover clears this pause.
    /// </summary>
    public void OnError() {
      this.pause = true;
    }
    /// <summary>
    /// The server's "return_from_quit" reply is handled by Recover.
    /// </summary>
    public void OnRecover() {
      BattleSocket.Data data = new BattleSocket.Data();
      data.message = "return_from_quit";
      battleSocket.SendPackage(data);
    }
    /// <summary>
    /// Acts only after an error pause; a finished battle closes the socket and loads the map,
    /// otherwise the loop resumes.
    /// </summary>
    public void Recover(JsonNode jsonNode) {
      if (this.pause == false) {
        return;
      }
      if (jsonNode["finished"].Get<bool>()) {
        this.CloseSocket();
        Singleton<MonsterSceneLoader>.Instance.LoadingMain(true);
        Singleton<MonsterSceneLoader>.Instance.Replace(Scene.Map);
      }
      else {
        this.pause = false;
      }
    }
    public void SetTimeLimit(float timeLimit, bool tutorial) {
      playtime = timeLimit;
      isTutorial = tutorial;
    }
    public virtual void SendLoaded() {
      BattleSocket.Data data = new BattleSocket.Data();
      data.message = "loaded";
      battleSocket.SendPackage(data);
    }
    /// <summary>
    /// The start coroutine begins even when jsonNode is null; bots from the message are stored with
    /// attackNum 0.
    /// </summary>
    public void OnStart(JsonNode jsonNode) {
      StartCoroutine(StartGame());
      if (jsonNode == null) {
        return;
      }
      JsonNode botNode = jsonNode["bots"];
      for (int i = 0; i < jsonNode["bots"].Count; i++) {
        firstBots.Add(new AutoPlayer((int)botNode[i]["id"].Get<long>(), 0, (float)botNode[i]["attacktime"].Get<double>()));
      }
    }
    [Serializable]
    private class BossAttack : BattleSocket.Data {
      public int attacknum;
    }
    [Serializable]
    private class SaveAttack : BattleSocket.Data {
      public int damage;
    }
    [Serializable]
    private class AutoAttack : BattleSocket.Data {
      public int id;
      public int attacknum;
      public int attacktimes;
    }
    /// <summary>
    /// Bots that arrive during the tutorial display are queued; otherwise their attack is scheduled
    /// at once.
    /// </summary>
    private void AddAutoAttacks(JsonNode jsonNode) {
      AutoPlayer autoPlayer = new AutoPlayer((int)jsonNode["id"].Get<long>(), (int)jsonNode["attacknum"].Get<long>(), (float)jsonNode["attacktime"].Get<double>());
      if (showingTutorial) {
        tutorialBots.Add(autoPlayer);
      }
      else {
        StartCoroutine(StartAutoAttack(autoPlayer));
      }
    }
    /// <summary>
    /// After the delay, the attack is sent only if the game is still running; ShowPlayerAttacks
    /// passes i + 1 as attackTimes.
    /// </summary>
    private IEnumerator StartAutoAttack(AutoPlayer autoPlayer, int attackTimes = 1) {
      yield return new WaitForSeconds(autoPlayer.answerTime);
      if (!started) {
        yield break;
      }
      AutoAttack autoAttack = new AutoAttack();
      autoAttack.message = "auto_attack";
      autoAttack.id = autoPlayer.id;
      autoAttack.attacknum = autoPlayer.attackNum;
      autoAttack.attacktimes = attackTimes;
      battleSocket.SendPackage(autoAttack);
    }
    public void SetAttack(float bossAtkTime) {
      this.bossAtkTime = bossAtkTime;
    }
    private void OnTeamDead(JsonNode jsonNode) {
      OnFinished();
      StartCoroutine(view.OnTeamDead(jsonNode));
    }
    private void OnTimesUp(JsonNode jsonNode) {
      OnFinished();
      StartCoroutine(view.OnTimesUp(jsonNode));
    }
    /// <summary>
    /// Setting the meter to -4 means the next boss attack needs 24 units, and the next boss_attack
    /// carries bossAttackNum + 1.
    /// </summary>
    private void OnTeamDamage(JsonNode jsonNode) {
      StartCoroutine(view.OnTeamDamage(Convert.ToSingle(jsonNode["damage"].Get<double>())));
      toSendBossAttack = true;
      bossAttack = -4;
      bossAttackNum++;
    }
    /// <summary>
    /// Without a boss kill, blocks lower a non-negative meter, which is floored and clamped at 0:
    /// 7.6 with 3 blocks gives 4. A negative meter is left as it is.
    /// </summary>
    private void OnDamage(JsonNode jsonNode) {
      string user = jsonNode["user"].Get<string>();
      float hp = Convert.ToSingle(jsonNode["hp"].Get<double>());
      if (jsonNode["bossdead"].Get<bool>()) {
        OnFinished();
        StartCoroutine(view.OnBossDead(jsonNode["results"], user, hp));
      }
      else {
        StartCoroutine(view.OnDamage(user, hp));
        if (bossAttack >= 0) {
          bossAttack = Mathf.Floor(bossAttack - Convert.ToInt16(jsonNode["blocks"].Get<long>()));
          if (bossAttack < 0) {
            bossAttack = 0;
          }
        }
      }
    }
    /// <summary>
    /// Clearing started ends the StartTimer loop and stops pending bot attacks from sending.
    /// </summary>
    private void OnFinished() {
      this.started = false;
      CloseSocket();
    }
    private void OnSaveAttack(JsonNode jsonNode) {
      view.OnSaveAttack(jsonNode["user"].Get<string>(), Convert.ToInt16(jsonNode["gemcount"].Get<long>()));
    }
    private void OnResetAttack(JsonNode jsonNode) {
      view.OnResetAttack(jsonNode["user"].Get<string>());
    }
    /// <summary>
    /// The server sends time as a string, and it replaces the local playtime.
    /// </summary>
    private void OnPauseUpdate(JsonNode jsonNode) {
      playtime = Convert.ToSingle(jsonNode["time"].Get<string>());
      view.PauseUpdate(
        Convert.ToSingle(jsonNode["bosshp"].Get<long>()),
        Convert.ToSingle(jsonNode["teamhp"].Get<long>())
      );
    }

    /// <summary>
    /// The loop waits a frame without changes while paused or isTutorial. The countdown stops while
    /// showingTutorial. Once playtime reaches 0, time_up is sent and the loop exits after that
    /// frame.
    /// </summary>
    public override IEnumerator StartTimer(OnTimeUpdate onUpdate, OnTimesUp onTimesUp, OnResult onResult) {
      this.onTimesUp = onTimesUp;
      this.onTimeUpdate = onUpdate;
      this.started = true;
      bool timeRemaining = true;
      if (!isTutorial) {
        for (int i = 0; i < firstBots.Count; i++) {
          StartCoroutine(StartAutoAttack(firstBots[i]));
        }
      }
      while (started && timeRemaining) {
        if (pause || isTutorial) {
          yield return new WaitForEndOfFrame();
          continue;
        }
        if (!showingTutorial) {
          playtime -= Time.deltaTime;
        }
        // Meter gain per frame is deltaTime / bossAtkTime.
        bossAttack += Time.deltaTime / bossAtkTime;
        onUpdate(playtime);
        view.UpdateAttack((int)Math.Floor(bossAttack));
        if (playtime <= 0f) {
          BattleSocket.Data data = new BattleSocket.Data();
          data.message = "time_up";
          battleSocket.SendPackage(data);
          timeRemaining = false;
        }
        // After the fast tutorial fill, the normal speed is restored once the attack is sent.
        if (toSendBossAttack && bossAttack >= 20) {
          toSendBossAttack = false;
          BossAttack bossAttackData = new BossAttack();
          bossAttackData.message = "boss_attack";
          bossAttackData.attacknum = bossAttackNum + 1;
          battleSocket.SendPackage(bossAttackData);
          if (showingTutorial) {
            bossAtkTime = tutorialBossAttack;
          }
        }
        yield return new WaitForEndOfFrame();
      }
    }
    /// <summary>
    /// Server time corrects the local countdown only while the game runs.
    /// </summary>
    private void UpdateTime(float playtime, float bossattack) {
      if (!started) {
        return;
      }
      print($"CHANGE: {this.playtime} > {playtime}");
      this.playtime = playtime;
    }
    private void AttackTick(JsonNode jsonNode) {
      view.UpdateAttack(Convert.ToInt16(jsonNode["time"].Get<long>()));
    }

    /// <summary>
    /// A correct answer adds hintScore or normalScore. A wrong answer subtracts minusScore only
    /// when newscore is strictly greater, so with newscore 5 and minusScore 10 nothing is taken and
    /// score is 0.
    /// </summary>
    public override Points Answer(bool correct, string answerContents) {
      answering = true;
      int score = 0;
      if (correct) {
        score = usedHint ? hintScore : normalScore;
        newscore += score;
      } else if (minusScore < newscore) {
        score = minusScore;
        newscore -= minusScore;
      }

      questionsAnswered++;
      AddAnswerData(correct ? "1" : "0", answerContents);
      return new Points(newscore, score, correctCount);
    }
    public virtual void SendAttack() {
      BattleSocket.Data data = new BattleSocket.Data();
      data.message = "damage";
      battleSocket.SendPackage(data);
    }
    public virtual void SendSaveAttack() {
      SaveAttack saveAttack = new SaveAttack();
      saveAttack.message = "save_attack";
      // Uses the same hint rule as Answer for a correct answer.
      saveAttack.damage = usedHint ? hintScore : normalScore;
      battleSocket.SendPackage(saveAttack);
    }
    public virtual void SendResetAttack() {
      BattleSocket.Data data = new BattleSocket.Data();
      data.message = "reset_attack";
      battleSocket.SendPackage(data);
    }
    public virtual void CloseSocket() {
      battleSocket.Close();
    }
    /// <summary>
    /// Saves the current speed and sets 0.5 s per unit, so 20 units fill in 10 s. Clearing
    /// isTutorial lets the loop run, and showingTutorial stops the countdown.
    /// </summary>
    public void ShowBossAttack() {
      tutorialBossAttack = bossAtkTime;
      bossAtkTime = 0.5f;
      showingTutorial = true;
      isTutorial = false;
    }
    /// <summary>
    /// After 5 s, each first bot attacks in turn, 2 s apart; then the loop is frozen again.
    /// </summary>
    public IEnumerator ShowPlayerAttacks() {
      yield return new WaitForSeconds(5);
      for (int i = 0; i < firstBots.Count; i++) {
        yield return StartAutoAttack(firstBots[i], i + 1);
        yield return new WaitForSeconds(2);
      }
      isTutorial = true;
      showingTutorial = false;
    }
    /// <summary>
    /// Restores the normal speed, unfreezes the loop, launches the queued bots and tells the
    /// server.
    /// </summary>
    public void FinishTutorial() {
      bossAtkTime = tutorialBossAttack;
      isTutorial = false;
      for (int i = 0; i < tutorialBots.Count; i++) {
        StartCoroutine(StartAutoAttack(tutorialBots[i]));
      }
      BattleSocket.Data data = new BattleSocket.Data();
      data.message = "finish_tutorial";
      battleSocket.SendPackage(data);
    }
  }

}
