/*
 * Serves as the base for game controllers, running the question cycle between a GameModel and a
 * GameView. Set must run first: it stores both objects and makes NextQuestion the step taken after
 * each answer. StartCountdown loads the first question, waits for the view's countdown and then
 * starts the model's timer. SubmitAnswer scores each answer in the model, waits for the view's
 * score change and then calls the answered handler. NextQuestion then loads a question and
 * restarts the hint and skip countdown coroutines. The answering, restarted and usedHint flags are
 * per question and are cleared on each load.
 */
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Core;
using DataController;

public abstract class IGameController : MonoBehaviour {
	/// <summary>
	/// When this is false, or on Stage.veryhard, NextQuestion calls InvalidateHint instead of
	/// starting the hint countdown.
	/// </summary>
	[SerializeField]
	public bool useHint = false;
	[SerializeField]
	public bool useRestart = false;
	protected GameView view;

	/**
	 * ゲームのデータを保持したクラス
	 */
	protected GameModel gameModel;

	/**
	 * ステージデータ
	 */
	protected Stage stage;

	/**
	 * 出題中の問題データ
	 */
	protected Dictionary<string, object> nextQuestion = null;

	/**
	 * 出題中かどうか
	 */
	protected bool answering = false;

	/**
	 * チュートリアルかどうか
	 */
	protected bool isTutorial = false;

	/**
	 * ゲームが開始したかどうか
	 */
	protected bool gameReady = false;

	/**
	 * 再挑戦を行ったかどうか
	 */
	protected bool restarted = false;

	/**
	 * 最初の問題かどうか
	 */
	protected bool isFirstQuestion = true;

	/**
	 * ボタンのサイズを設定し直したかどうか
	 */
	private bool buttonSizeSet = false;

	/**
	 * 回答ボタンを押下可能かどうか
	 */
	private bool canAnswer = true;

	/**
	 * ヒントカウントダウンのコルーチン
	 */
	private Coroutine hintCountdown;

	/**
	 * スキップカウントダウンのコルーチン
	 */
	private Coroutine skipCountdown;

	/**
	 * ヒントボタンを使用したかどうか
	 */
	protected bool usedHint = false;


	/*
	 * 調査モードかどうか
	 */
	private bool errorcheckMode = false;

	/**
	 * 混合問題の場合の出題問題の種類
	 */
	protected string[] mixQtypes;

	/**
	 * 混合問題の制御かどうか
	 */
	private bool mixController;

	/**
	 * スキップして良いかの処理
	 */
	private event OnSkipOverride onSkipOverride;

	/**
	 * チュートリアル開始時の処理
	 */
	private event OnTutorial tutorial;

	/**
	 * ゲーム問題が読み込まれた時の処理
	 */
	private event QuestionLoaded questionLoaded;

	/**
	 * 問題に回答した時の処理
	 */
	private event QuestionAnswered questionAnswered;

	/**
	 * ゲームが終了した時の処理
	 */
	private event OnGameFinished onGameFinished;

	/**
	 * 回答ボタンが押下された場合の処理
	 */
	private event OnClickAnswer onClickAnswer;

	/**
	 * 他アプリケーションからの復帰、子アプリケーションへの遷移処理
	 */
	private event OnSendToBackground onBackground;

	/**
	 * 他アプリケーションから起動処理
	 */
	private event OnReturnFromBackground onReturn;

	/**
	 * データのセット
	 */
	public void Set(GameModel model, GameView view, string qtype, Stage stage, bool mixController) {
		// AddQuestionAnsweredEvent assigns rather than adds. A later call to it therefore replaces
		// NextQuestion as the after-answer step.
		gameModel = model;
		this.view = view;
		this.stage = stage;
		this.mixController = mixController;

		// OnQuestionAnswered
		AddQuestionAnsweredEvent(NextQuestion);
		// OnGameFinished
		model.AddOnGameFinishedEvent(OnGameFinished);
	}

	/**
	 * 混合問題の出題問題の種類を設定する
	 */
	public void SetMixQtypes(string[] mixQtypes) {
		this.mixQtypes = mixQtypes;
	}

	/**
	 * カウントダウン処理
	 */
	public IEnumerator StartCountdown() {
		Load();
		// The timer starts only after the view's countdown coroutine finishes. It receives the
		// view's time, time-up and result callbacks.
		yield return view.StartCountdown();
		StartCoroutine(gameModel.StartTimer(view.OnTimeUpdate, view.OnTimesUp, view.OnResult));
	}

	/**
	 * ゲーム読み込み
	 */
	public virtual void Load() {
		// A mix controller loads no question here, so Load starts no hint or skip countdown.
		if(mixController){
			return;
		}

		NextQuestion ();
	}

	/**
	 * 次の問題を読み込む
	 */
	public void NextQuestion() {

		// The flags and the model's answering state are cleared before the time-up check. They are
		// reset even when no question follows.
		SetFlagsToFalse();
		gameModel.SetAnswering(false);
		// 時間切れの場合は問題を出題しない
		if(gameModel.IsTimeUp()) {
			return;
		}

		Dictionary<string, object> question = gameModel.NextQuestion();
		// If test mode is over, no more question
		if(stage == Stage.test && question == null) {
			view.SetTitle("お疲れ様です！:3");
			return;
		}

		// The indexer needs the name and sortingnum keys; a missing key throws
		// KeyNotFoundException.
		UnityEngine.Debug.Log("Loaded:" + question["name"] + ", " + question["sortingnum"]);
		isTutorial = false;
		LoadQuestion(question);

		if (stage != Stage.veryhard && useHint) {
			// Stopping the old coroutine keeps a single hint countdown running. The button stays
			// hidden until the model calls the first callback, and the second callback receives
			// progress values.
			if (hintCountdown != null) {
				StopCoroutine (hintCountdown);
			}
			view.ToggleHintActive(false);
			hintCountdown = StartCoroutine(gameModel.EnableHint(() => {
				view.ToggleHintActive(true);
			}, (value) => {
				view.HintProgress(value);
			}));
		} else {
			view.InvalidateHint();
		}

		// The skip countdown restarts on every question, whatever the stage or settings.
		if (skipCountdown != null) {
			StopCoroutine (skipCountdown);
		}
		skipCountdown = StartCoroutine(gameModel.EnableSkip(() => {
			view.ToggleSkipActive(true);
		}, (value) => {
			view.SkipProgress(value);
		}));
	}

	public virtual void LoadQuestion(Dictionary<string, object> question) {
		// The question is kept so that Restart can reload the same one. questionLoaded listeners
		// run last, after the restart button is set.
		nextQuestion = question;
		if(useRestart) {
			view.ToggleRestartActive(true);
		} else {
			view.InvalidateRestart();
		}

		if(questionLoaded != null) {
			questionLoaded();
		}
	}

	// ゲーム開始時
	public virtual void OnStartedGame() {
		gameReady = true;
		view.ToggleTitleActive(true);

		// The tutorial handler runs only before the first answer, and only in the tutorial or
		// normal stage.
		if (isFirstQuestion && tutorial != null) {
			if (stage == Stage.tutorial || stage == Stage.normal) {
				tutorial();
			}
		}
	}

	// ボタン押下
	protected void OnClickAnswer() {
		if (isFirstQuestion) {
			isFirstQuestion = false;
			var hints = gameObject.GetComponentInChildren<GestureHint> ();
			if (hints != null) {
				hints.CancelHint ();
			}
			view.ToggleTitleActive (false);
		}

		answering = true;
		gameModel.SetAnswering(true);
		// These buttons stay hidden until the next load. LoadQuestion shows restart again when
		// useRestart is set, and the countdowns in NextQuestion show hint and skip.
		view.ToggleHintActive(false);
		view.ToggleRestartActive(false);
		view.ToggleSkipActive(false);
		if(onClickAnswer != null) {
			onClickAnswer();
		}
	}

	#region ポーズ系
	/**
	 * バックグラウンドにいった時とバックグラウンドからきた時の処理
	 */
	private void OnApplicationPause(bool pauseStatus) {
		// Unity passes true when the app goes to the background and false when it returns. Both
		// are ignored before OnStartedGame sets gameReady, and after time is up.
		if(!gameReady || gameModel.IsTimeUp()) {
			return;
		}

		if (pauseStatus && onBackground != null) {
			onBackground();
		} else if(onReturn != null){
			onReturn();
		}
	}

	/**
	 * 時間を止める
	 */
	public void Pause() {
		gameModel.Pause();
	}

	/**
	 * 時間を進める
	 */
	public int Resume() {
		// Returns the model's pause count after one has been taken off for this resume.
		gameModel.Resume();
		gameModel.ReducePauseCount();
		return gameModel.PauseCount();
	}

	/**
	 * ゲームが終了した場合
	 */
	public void OnGameFinished() {
		view.ToggleHintActive(false);
		view.ToggleRestartActive(false);
		view.ToggleSkipActive(false);

		if(onGameFinished != null) {
			onGameFinished();
		}
	}
	#endregion

	// Busy
	public void Busy() {
		// Before Set the view is null, so Busy and Free do nothing. Otherwise they change
		// usability only and leave the buttons shown.
		if(view == null) {
			return;
		}

		view.ToggleHintUsable(false);
		view.ToggleRestartUsable(false);
		view.ToggleSkipUsable(false);
	}

	// Free
	public void Free() {
		if(view == null) {
			return;
		}

		view.ToggleHintUsable(true);
		view.ToggleRestartUsable(true);
		view.ToggleSkipUsable(true);
	}

	/**
	 * 再挑戦
	 */
	public virtual void Restart() {
		// restarted stays true until the next NextQuestion clears it through SetFlagsToFalse.
		restarted = true;
		LoadQuestion(nextQuestion);
	}

	/**
	 * スキップ
	 */
	public virtual void Skip() {
		// An override replaces the default skip entirely: no skip is recorded and no question is
		// loaded.
		if(onSkipOverride != null) {
			onSkipOverride();
			return;
		}
		isFirstQuestion = false;
		gameModel.UsedSkip();
		NextQuestion();
	}

	/**
	 * ヒント
	 */
	public virtual void Hint() {
		gameModel.SetUsedHint(true);
		usedHint = true;
	}

	/**
	 * 回答処理。
	 */
	public IEnumerator SubmitAnswer(bool correct, string answerData = null) {
		// canAnswer drops a second submission while the score change is running, so two quick taps
		// score only once. questionAnswered is invoked with no null check, so Set must have
		// registered it.
		if(!canAnswer) {
			yield break;
		}
		canAnswer = false;

		var points = gameModel.Answer(correct, answerData);
		yield return view.ChangeScore(correct, points.newscore, points.points, points.correctCount);

		canAnswer = true;
		questionAnswered();
	}

	/**
	 * ゲーム画面で回答する場合
	 */
	public IEnumerator SubmitAnswer(bool correct, string answerData, int gamePoints) {
		if(!canAnswer) {
			yield break;
		}
		canAnswer = false;

		var points = gameModel.Answer(correct, answerData, gamePoints);
		yield return view.ChangeScore(correct, points.newscore, points.points, points.correctCount);

		canAnswer = true;
		questionAnswered();
	}

	/// <summary>
	/// 最初の問題かどうかを設定する
	/// </summary>
	public void SetIsFirstQuestion(bool isFirstQuestion) {
		this.isFirstQuestion = isFirstQuestion;
	}

	// Gesture
	private void GestureHint(bool isTouchHint) {
		// Searches the whole scene, whereas OnClickAnswer looks only under this object. True
		// starts the hint coroutine and false cancels it.
		GestureHint hints = FindObjectOfType<GestureHint>();
		if(hints != null) {
			if(isTouchHint) {
				StartCoroutine (hints.StartHint());
			} else {
				hints.CancelHint();
			}
		}
	}

	// Change Background
	public void SetBackgroundColor(Color? color = null) {
		view.SetBackgroundColor(color);
	}

	// Set Flag
	public void SetFlagsToFalse() {
		answering = false;
		restarted = false;
		usedHint = false;
	}

	/**
	 * iPhoneXは特殊な画面のため、対象となるのどうか
	 */
	public bool IsIPhoneX() {
		// Only exact landscape pixel sizes match. 2436×1125 returns true, but the same screen in
		// portrait, 1125×2436, returns false.
		return Screen.width == 2436 && Screen.height == 1125;
	}

	/**
	 * ボタンのサイズをセットしてあるかどうか
	 * 
	 * @return セットしてあるかどうか
	 */
	public bool IsButtonSizeSet() {
		return buttonSizeSet;
	}

	/**
	 * ボタンのサイズをセットした
	 */
	public void ButtonSizeSet() {
		this.buttonSizeSet = true;
	}

	//---------------------------------------
	// 各イベントの追加
	//---------------------------------------
	public void AddSkipOverride(OnSkipOverride onSkipOverride) {
		// AddSkipOverride, AddTutorial and AddQuestionAnsweredEvent assign, so only the latest
		// handler is kept. The other Add methods use +=, so handlers accumulate, and one added
		// twice runs twice.
		this.onSkipOverride = onSkipOverride;
	}

	public void AddOnFinshedEvent(OnGameFinished onGameFinished) {
		this.onGameFinished += onGameFinished;
	}

	public void AddOnQuestionLoadedEvent(QuestionLoaded questionLoaded) {
		this.questionLoaded += questionLoaded;
	}

	public void AddOnClickAnswerEvent(OnClickAnswer onClickAnswer) {
		this.onClickAnswer += onClickAnswer;
	}

	public void AddTutorial(OnTutorial tutorial) {
		this.tutorial = tutorial;
	}

	public void AddQuestionAnsweredEvent(QuestionAnswered questionAnswered) {
		this.questionAnswered = questionAnswered;
	}

	public void AddOnSendToBackgroundEvent(OnSendToBackground onBackground) {
		this.onBackground += onBackground;
	}

	public void AddOnReturnFromBackground(OnReturnFromBackground onReturn) {
		this.onReturn += onReturn;
	}
}
