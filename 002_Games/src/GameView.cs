using System.Collections;
using UnityEngine;

/// <summary>
/// The battle screen as the game controllers and the model see it: title, score, countdown, timer
/// and the hint, restart and skip buttons. BossView implements it.
/// </summary>
public interface GameView
{
	void SetTitle(string title);
	void ToggleTitleActive(bool active);
	void ToggleHintActive(bool active);
	void ToggleHintUsable(bool usable);
	void ToggleRestartActive(bool active);
	void ToggleRestartUsable(bool usable);
	void ToggleSkipActive(bool active);
	void ToggleSkipUsable(bool usable);
	void InvalidateHint();
	void InvalidateRestart();
	void HintProgress(float progress);
	void SkipProgress(float progress);
	IEnumerator StartCountdown();
	IEnumerator ChangeScore(bool correct, int newscore, int points, int correctPoints);
	void OnTimeUpdate(float playtime);
	void OnTimesUp();
	void OnResult(int newscore, DataController.IGame gameData);
	void SetBackgroundColor(Color? color);
}
