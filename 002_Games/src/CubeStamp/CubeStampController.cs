/*
 * Runs a rolling-stamp puzzle: a cube stamp is tipped one tile at a time across a square board,
 * and the player must land it on the goal tile facing the right way within a limited number of
 * moves. LoadQuestion parses the board and limits, and CreateBoard spawns the tiles and the stamp.
 * InvokeRotation tips the cube around a pivot object, and OnRotationComplete then re-enables the
 * buttons that lead to valid tiles through LimitDirection. Collision callbacks either accept the
 * goal or roll the last move back, via OnGoal and OnSideCollide. directionHistory and movedCount
 * are kept in step as moves are pushed and popped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Experimental.UIElements;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace CubeStamp {

public class CubeStampController : IGameController {

	[SerializeField] GameObject stampNormal;
	[SerializeField] GameObject[] stampPrefabs;
	[SerializeField] GameObject stampJuji;
	[SerializeField] GameObject[] stampJujiPrefabs;
	[SerializeField] GameObject movingObject;
	[SerializeField] GameObject container;
	[SerializeField] GameObject[] directionalButtons;
	[SerializeField] GameObject undoButton;
	
	[SerializeField] GameObject floorContainer;
	[SerializeField] GameObject floorPrefabNormal;
	[SerializeField] GameObject[] floorPrefabsGoal;
	[SerializeField] GameObject[] floorPrefabsGoalJuji;
	[SerializeField] Material floorBlue;
	[SerializeField] Material floorWhite;
	
	[SerializeField] Text nokoriCount;
	[SerializeField] Color[] nokoriCountColors;
	[SerializeField] Image nokoriFrame;
	[SerializeField] Sprite[] nokoriFrameSprites;
	
	int numFloorOnSide;
	/// <summary>
	/// Tile codes indexed [row][column], one character per comma-separated cell of each board row.
	/// </summary>
	char[][] floorParamArray;
	bool isJuji;
	
	float floorDistance = 1;
	
	Quaternion futureRotation;
	
	GameObject stamp;
	GameObject stampWrong;
	GameObject stampCorrect;
	GameObject floorGoal;
	GameObject floorGoalWrong;
	GameObject floorGoalCorrect;
	
	bool canRotate;
	bool isGoalNow;
	bool isFalling;
	/// <summary>
	/// x is the column and y is the row in floorParamArray.
	/// </summary>
	Vector2 nowPosition;
	
	/// <summary>
	/// Stack of direction codes, where 0 decreases x, 1 decreases y, 2 increases x and 3 increases
	/// y; Undo and the rollback paths pop it.
	/// </summary>
	List<int> directionHistory;
	
	int movedCount;
	int maxMoveCount;
	
	char faceDirection;
	char topDirection;
	char goalDirection;
	
	/// <summary>
	/// Maps the direction letters from the question to world axes; 'n' maps to zero for the goal
	/// that accepts any orientation.
	/// </summary>
	Dictionary<char, Vector3> charVecDict = new Dictionary<char, Vector3> {
		{'f', Vector3.forward},
		{'b', -Vector3.forward},
		{'u', Vector3.up},
		{'d', -Vector3.up},
		{'l', -Vector3.right},
		{'r', Vector3.right},
		{'n', Vector3.zero}
	};
	
	/// <summary>
	/// Opposite of each direction code: 0 and 2 swap, and 1 and 3 swap.
	/// </summary>
	int[] undoDirection = {2, 3, 0, 1};
	
	public override void LoadQuestion (Dictionary<string, object> question) {
		// The collision controller stays off while the old board is torn down and the new one is
		// built; CreateBoard turns it back on.
		CubeStampCollisionController.isActive = false;
		canRotate = true;
		isGoalNow = false;
		
		stampNormal.SetActive(false);
		stampJuji.SetActive(false);
		// The wrong/correct stamp and goal variants are instantiated per question, so the previous
		// ones are destroyed before new ones are made.
		if (stampWrong != null) Destroy(stampWrong);
		if (stampCorrect != null) Destroy(stampCorrect);
		if (floorGoalWrong != null) Destroy(floorGoalWrong);
		if (floorGoalCorrect != null) Destroy(floorGoalCorrect);
		
		directionHistory = new List<int>();
		
		undoButton.GetComponent<LongPressButton>().Disable();
		
		isFalling = false;
		
		foreach (Transform c in floorContainer.transform) {
			Destroy(c.gameObject);
		}
		
		base.LoadQuestion(question);
		
		string[] rows = ((IList<object>)nextQuestion["board"]).Select(Convert.ToString).ToArray();
		numFloorOnSide = rows.Length;
		floorParamArray = new char[numFloorOnSide][];
		
		for (int i = 0; i < numFloorOnSide; ++i) {
			// Each cell keeps only its first character, so "1", "s", "g" and "0" become
			// single-char codes.
			floorParamArray[i] = rows[i].Split(',').Select(str => str[0]).ToArray();
		}
		
		maxMoveCount = Convert.ToInt32(nextQuestion["times"]);
		
		faceDirection = Convert.ToChar(nextQuestion["stamp_dir"]);
		topDirection = Convert.ToChar(nextQuestion["stamp_top_dir"]);
		goalDirection = Convert.ToChar(nextQuestion["goal_rot"]);
		// A goal_rot of 'n' selects the cross-shaped stamp and goal, whose orientation is not
		// checked in OnGoal.
		isJuji = goalDirection == 'n';
		
		movedCount = 0;
		
		nokoriCount.text = maxMoveCount.ToString();
		nokoriCount.color = nokoriCountColors[1];
		nokoriFrame.sprite = nokoriFrameSprites[1];
		
		CreateBoard();
		
		LimitDirection();
	}
	
	/// <summary>
	/// The stamp is reparented to the pivot with world pose kept, so rotating the pivot tips the
	/// cube over its bottom edge.
	/// </summary>
	IEnumerator RotateCube (Hashtable iTweenParams) {
		yield return new WaitForSeconds(0.1f);
		stamp.transform.SetParent(movingObject.transform, true);
		iTween.RotateTo(movingObject, iTweenParams);
		yield return new WaitForSeconds(1);
	}
	
	public void OnRotationComplete () {
		stamp.transform.SetParent(container.transform, true);
		// Resetting the pivot lets the next move's tween start from zero rotation.
		movingObject.transform.rotation = Quaternion.identity;
		if (!isFalling) LimitDirection();
	}
	
	public void OnSideCollideWrapper () {
		StartCoroutine(OnSideCollide());
	}
	
	IEnumerator OnSideCollide () {
		isFalling = true;
		
		for (int i = 0; i < directionalButtons.Length; ++i) {
			directionalButtons[i].GetComponent<LongPressButton>().Disable();
		}
		undoButton.GetComponent<LongPressButton>().Disable();
		
		yield return new WaitForSeconds(0.3f);
		
		stampWrong.transform.position = stamp.transform.position;
		stampWrong.transform.rotation = stamp.transform.rotation;
		// Parenting the wrong stamp to the wrong goal tile makes it sink together with that tile.
		stampWrong.transform.parent = floorGoalWrong.transform;
		
		stamp.SetActive(false);
		stampWrong.SetActive(true);
		floorGoal.SetActive(false);
		floorGoalWrong.SetActive(true);
		
		Hashtable iTweenParams = new Hashtable();
		iTweenParams.Add("oncomplete", "OnSideCollideComplete");
		iTweenParams.Add("oncompletetarget", this.gameObject);
		// Drops the tile 7.5 units straight down over one second.
		iTweenParams.Add("position", floorGoalWrong.transform.position - 7.5f * Vector3.up);
		iTweenParams.Add("time", 1f);
		iTweenParams.Add("easetype", iTween.EaseType.linear);
		
		iTween.MoveTo(floorGoalWrong, iTweenParams);
	}
	
	public void OnSideCollideComplete () {
		
		// Undoes the last move at once, without a tween, by tipping the cube in the opposite
		// direction around the matching pivot edge.
		Vector3 rot = new Vector3();
		
		switch (undoDirection[directionHistory.Last()]) {
			case 0:
				movingObject.transform.position = stamp.transform.position + new Vector3(-0.5f, -0.5f, 0);
				rot = new Vector3(0, 0, 90);
				nowPosition.x--;
				break;
			case 1:
				movingObject.transform.position = stamp.transform.position + new Vector3(0, -0.5f, 0.5f);
				rot = new Vector3(90, 0, 0);
				nowPosition.y--;
				break;
			case 2:
				movingObject.transform.position = stamp.transform.position + new Vector3(0.5f, -0.5f, 0);
				rot = new Vector3(0, 0, -90);
				nowPosition.x++;
				break;
			case 3:
				movingObject.transform.position = stamp.transform.position + new Vector3(0, -0.5f, -0.5f);
				rot = new Vector3(-90, 0, 0);
				nowPosition.y++;
				break;
		}
		
		directionHistory.RemoveAt(directionHistory.Count - 1);
		movedCount--;
		
		stamp.transform.SetParent(movingObject.transform, true);
		movingObject.transform.Rotate(rot);
		
		isFalling = false;
		stamp.SetActive(true);
		stampWrong.SetActive(false);
		floorGoal.SetActive(true);
		floorGoalWrong.SetActive(false);
		// Moves the sunk tile back under the goal so it is ready for another fall.
		floorGoalWrong.transform.position = floorGoal.transform.position;
		OnRotationComplete();
	}

	public void OnGoalWrapper () {
		StartCoroutine(OnGoal());
	}
	
	IEnumerator OnGoal () {
		// q and -q describe the same rotation, so the absolute dot product near 1 means the
		// stamp's predicted orientation matches the goal tile.
		if (isJuji || Mathf.Abs(Quaternion.Dot(futureRotation, floorGoal.transform.rotation)) > 0.99999f) {
			OnClickAnswer();
			isGoalNow = true;
			yield return new WaitForSeconds(0.2f);
			
			stampCorrect.transform.position = stamp.transform.position;
			stampCorrect.transform.rotation = stamp.transform.rotation;
			
			floorGoal.SetActive(false);
			floorGoalCorrect.SetActive(true);
			stamp.SetActive(false);
			stampCorrect.SetActive(true);
			
			yield return SubmitAnswer(true, null);
		}
		else {
			floorGoal.GetComponent<CubeStampBounceController>().BounceKey();
			
			// Rejected landing: nowPosition is moved back opposite the last direction before that
			// entry is popped.
			switch (directionHistory.Last()) {
				case 0:
					nowPosition.x++;
					break;
				case 1:
					nowPosition.y++;
					break;
				case 2:
					nowPosition.x--;
					break;
				case 3:
					nowPosition.y--;
					break;
			}
			
			directionHistory.RemoveAt(directionHistory.Count - 1);
			movedCount--;
			
			Hashtable rotateBackTable = new Hashtable();
			rotateBackTable.Add("oncomplete", "OnRotationComplete");
			rotateBackTable.Add("oncompletetarget", this.gameObject);
			rotateBackTable.Add("time", 0.5f);
			rotateBackTable.Add("rotation", Vector3.zero);
 			
 			// While the stamp is still a child of the pivot, rotating the pivot back to zero
 			// carries the stamp back to its pre-move pose.
 			iTween.Stop(movingObject);
 			iTween.RotateTo(movingObject, rotateBackTable);
		}
	}
	
	public void Undo () {
		// Rolls in the opposite of the last recorded direction; isUndo makes InvokeRotation pop
		// the history instead of pushing.
		InvokeRotation(undoDirection[directionHistory.Last()], true);
	}
	
	public void PressDirectionButton (int direction) {
		InvokeRotation(direction);
	}
	
	void InvokeRotation (int direction, bool isUndo = false) {
		// canRotate blocks new input until LimitDirection runs after the current roll.
		if (canRotate) {
			canRotate = false;
			
			if (!isUndo) {
				directionHistory.Add(direction);
				movedCount++;
			}
			else {
				directionHistory.RemoveAt(directionHistory.Count - 1);
				movedCount--;
			}
			
			for (int i = 0; i < directionalButtons.Length; ++i) {
				directionalButtons[i].GetComponent<LongPressButton>().Disable();
			}
			
			undoButton.GetComponent<LongPressButton>().Disable();
			
			Hashtable iTweenParams = new Hashtable();
			iTweenParams.Add("oncomplete", "OnRotationComplete");
	 		iTweenParams.Add("oncompletetarget", base.gameObject);
	 		iTweenParams.Add("time", 0.2f);
			
			// The pivot sits 0.5 below the cube centre and 0.5 toward the move, on the bottom edge
			// the cube tips over. A 90° turn about that edge moves the cube one tile.
			// futureRotation predicts the stamp's final rotation for the goal check.
			switch (direction) {
				case 0:
					movingObject.transform.position = stamp.transform.position + new Vector3(-0.5f, -0.5f, 0);
					iTweenParams.Add("z", 90f);
					futureRotation = Quaternion.AngleAxis(90f, Vector3.forward) * stamp.transform.rotation;
					nowPosition.x--;
					break;
				case 1:
					movingObject.transform.position = stamp.transform.position + new Vector3(0, -0.5f, 0.5f);
					iTweenParams.Add("x", 90f);
					futureRotation = Quaternion.AngleAxis(90f, Vector3.right) * stamp.transform.rotation;
					nowPosition.y--;
					break;
				case 2:
					movingObject.transform.position = stamp.transform.position + new Vector3(0.5f, -0.5f, 0);
					iTweenParams.Add("z", -90f);
					futureRotation = Quaternion.AngleAxis(-90f, Vector3.forward) * stamp.transform.rotation;
					nowPosition.x++;
					break;
				case 3:
					movingObject.transform.position = stamp.transform.position + new Vector3(0, -0.5f, -0.5f);
					iTweenParams.Add("x", -90f);
					futureRotation = Quaternion.AngleAxis(-90f, Vector3.right) * stamp.transform.rotation;
					nowPosition.y++;
					break;
			}
			StartCoroutine(RotateCube(iTweenParams));
		}
	}
	
	/// <summary>
	/// Re-enables every button, then disables any direction that would leave the board or enter a
	/// '0' cell. The x == 0 and y == 0 checks short-circuit before an index of -1 is read. The
	/// bounds treat the board as square, as CreateBoard does.
	/// </summary>
	void LimitDirection () {
		canRotate = false;
		int x = (int) nowPosition.x;
		int y = (int) nowPosition.y;
		
		for (int i = 0; i < directionalButtons.Length; ++i) {
			directionalButtons[i].GetComponent<LongPressButton>().Reset();
		}
		
		if (x == 0 || floorParamArray[y][x - 1] == '0') {
			directionalButtons[0].GetComponent<LongPressButton>().Disable();
		}
		if (x == floorParamArray.Length - 1 || floorParamArray[y][x + 1] == '0') {
			directionalButtons[2].GetComponent<LongPressButton>().Disable();
		}
		if (y == 0 || floorParamArray[y - 1][x] == '0') {
			directionalButtons[1].GetComponent<LongPressButton>().Disable();
		}
		if (y == floorParamArray[0].Length - 1 || floorParamArray[y + 1][x] == '0') {
			directionalButtons[3].GetComponent<LongPressButton>().Disable();
		}
		
		// Example: with 6 allowed moves and 4 made, the counter shows 2.
		nokoriCount.text = (maxMoveCount - movedCount).ToString();
		nokoriCount.color = nokoriCountColors[1];
		nokoriFrame.sprite = nokoriFrameSprites[1];
		
		// When all moves are used and the goal was not reached, only undo stays possible, and
		// index 0 of the colors and sprites marks that state.
		if (movedCount == maxMoveCount && !isGoalNow) {
			for (int i = 0; i < directionalButtons.Length; ++i) {
				directionalButtons[i].GetComponent<LongPressButton>().Disable();
			}
			nokoriFrame.sprite = nokoriFrameSprites[0];
			nokoriCount.color = nokoriCountColors[0];
		}
		
		if (directionHistory.Count == 0) {
			undoButton.GetComponent<LongPressButton>().Disable();
		}
		else {
			undoButton.GetComponent<LongPressButton>().Reset();
		}
		
		canRotate = true;
	}
	
	void CreateBoard () {
		// Centres the board on the origin. For 5 tiles per side, boardStartPos is -2, so columns
		// run from x -2 to 2 and rows from z 2 down to -2.
		float boardStartPos = - numFloorOnSide / 2f + 0.5f;
		for (int i = 0; i < numFloorOnSide; ++i) {
			for (int j = 0; j < numFloorOnSide; ++j) {
				var curParam = floorParamArray[i][j];
				
				float posX = boardStartPos + floorDistance * j;
				float posZ = -boardStartPos - floorDistance * i;
				
				switch (curParam) {
					case '1':
						GameObject go = Instantiate(floorPrefabNormal);
						// (i + j) parity gives a checkerboard of blue and white tiles.
						go.GetComponent<MeshRenderer>().material = (i + j) % 2 == 0 ? floorBlue : floorWhite;
						go.transform.SetParent(floorContainer.transform, false);
						go.transform.position = new Vector3(posX, go.transform.position.y, posZ);
						break;
					// The start cell gets a normal tile and also places the stamp there.
					case 's':
						go = Instantiate(floorPrefabNormal);
						go.GetComponent<MeshRenderer>().material = (i + j) % 2 == 0 ? floorBlue : floorWhite;
						go.transform.SetParent(floorContainer.transform, false);
						go.transform.position = new Vector3(posX, go.transform.position.y, posZ);
						nowPosition = new Vector2(j, i);
						
						if (isJuji) {
							stampJuji.SetActive(true);
							stamp = stampJuji;
							stampWrong = Instantiate(stampJujiPrefabs[0], container.transform);
							stampCorrect = Instantiate(stampJujiPrefabs[1], container.transform);
						}
						else {
							stampNormal.SetActive(true);
							stamp = stampNormal;
							stampWrong = Instantiate(stampPrefabs[0], container.transform);
							stampCorrect = Instantiate(stampPrefabs[1], container.transform);
						}
							
						// Rotation is cleared first because the stamp object is reused across
						// questions.
						stamp.transform.rotation = Quaternion.identity;
						
						stamp.transform.position = new Vector3(posX, 0.5f, posZ);
						// The stamp's forward axis points opposite the face direction, and its up
						// axis points along the top direction.
						stamp.transform.localRotation = Quaternion.LookRotation(-charVecDict[faceDirection], charVecDict[topDirection]);
						break;
					// The goal cell gets no normal tile; the goal prefab's rotation encodes the
					// required facing. The wrong and correct variants share its pose so they can
					// be swapped in place.
					case 'g':
						var floorPrefabsToUse = isJuji ? floorPrefabsGoalJuji : floorPrefabsGoal;
						floorGoal = Instantiate(floorPrefabsToUse[0], floorContainer.transform);
						floorGoal.transform.position = new Vector3(posX, floorGoal.transform.position.y, posZ);
						switch (goalDirection) {
							case 'f':
								floorGoal.transform.rotation = Quaternion.AngleAxis(-90f, Vector3.right) * Quaternion.AngleAxis(180f, Vector3.forward);
								break;
							case 'b':
								floorGoal.transform.rotation = Quaternion.AngleAxis(-90f, Vector3.right);
								break;
							case 'l':
								floorGoal.transform.rotation = Quaternion.AngleAxis(-90f, Vector3.right) * Quaternion.AngleAxis(90f, Vector3.forward);
								break;
							case 'r':
								floorGoal.transform.rotation = Quaternion.AngleAxis(-90f, Vector3.right) * Quaternion.AngleAxis(-90f, Vector3.forward);
								break;
							case 'n':
								break;
						}
						floorGoalWrong = Instantiate(floorPrefabsToUse[1], floorGoal.transform.position, floorGoal.transform.rotation, floorContainer.transform);
						floorGoalCorrect = Instantiate(floorPrefabsToUse[2], floorGoal.transform.position, floorGoal.transform.rotation, floorContainer.transform);
						break;
				}
			}
		}
		CubeStampCollisionController.isActive = true;
	}
}
}
