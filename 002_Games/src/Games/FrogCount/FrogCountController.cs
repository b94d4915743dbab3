/*
 * Runs a counting round: a prefab model is placed in the scene, the player turns a camera around
 * it and enters a count from 0 to 99. Load hooks the counter's submit event to SubmitAnswer, so it
 * must run before any answer. Each LoadQuestion swaps in the next model, sets the camera turn
 * duration and unlocks side views by level, and faces the camera forward. SubmitAnswer locks the
 * view buttons and starts ShowAnswer, which compares the count with the question's "ans" value and
 * reports the result.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using System.Collections;
using System.Collections.Generic;

namespace Games.FrogCount
{
	public class FrogCountController : IGameController
	{
		[SerializeField]
		private CounterButtons counterButtons;
		[SerializeField]
		private GameObject centerMainCamera;
		[SerializeField]
		private GameObject cameraButtonsLabel;
		[SerializeField]
		private Button[] cameraButtons;
		[SerializeField]
		private Sprite cameraButtonSprite;
		[SerializeField]
		private Sprite cameraButtonActiveSprite;
		[SerializeField]
		private Material hara;
		[SerializeField]
		private RectTransform switchCameraButtonsParentRect;
		[SerializeField]
		private RectTransform switchCameraButtonsRect;
		private int userInput = 0;
		private GameObject puzzle;
		private int answeredNum;
		private float time = 1f;

		private void FixRect()
		{
			// Scale
			float ga = (float)Screen.width / ((float)Screen.height * 1.25f);
			// Width over 1.25 times height: a 1080 by 1920 screen gives 1080 / 2400 = 0.45,
			// applied to x and y only.
			switchCameraButtonsRect.localScale = new Vector3(ga,ga,1);
			// UI raycast
			float ca = switchCameraButtonsRect.sizeDelta.x * switchCameraButtonsRect.localScale.x;
			// The parent becomes a square as wide as the scaled child, so its touch area follows
			// the shrunken buttons.
			switchCameraButtonsParentRect.sizeDelta = new Vector2(ca,ca);
		}

		/// <summary>
		/// Sets the duration of SwitchCamera's turn: level 70 and above uses 0, 30 to 69 half a
		/// second, lower levels a full second.
		/// </summary>
		private void ChangeTime(int level)
		{
			if(level >= 70) {
				time = 0f;
			}else if(level >= 30) {
				time = 0.5f;
			}else{
				time = 1f;
			}
		}

		public override void Load()
		{
			base.Load();
			// Fix Rect
			FixRect();
			// Init CounterButtons
			counterButtons.onSubmitPressed += SubmitAnswer;
			counterButtons.SetCountMinMax(0, 99);
		}

		public override void LoadQuestion(Dictionary<string, object> question)
		{
			base.LoadQuestion(question);
			// Destroy previous question
			if(puzzle != null) {
				Destroy(puzzle);
			}
			// Refresh Counter label
			counterButtons.Refresh();
			// Create next question
			int level = System.Convert.ToInt32(question["level"]);
			ChangeTime(level);
			// Button 2 matches the zero yaw the camera is reset to, so the highlighted button and
			// the view agree at the start.
			InitCamera(2);
			LoadNextMountain(level);
			// Activate camera buttons
			cameraButtons[0].interactable = level >= 70;
			cameraButtons[1].interactable = true;
			cameraButtons[2].interactable = level >= 30;
			cameraButtons[3].interactable = true;
			cameraButtonsLabel.SetActive(true);
		}

		private void LoadNextMountain(int level)
		{
			if(puzzle != null) {
				Destroy(puzzle);
			}
			// Only levels 30 and 40 shift the model off the origin; every other level, 35
			// included, keeps x and z at zero, three units up.
			float mountainX = 0f;
			float mountainZ = 0f;
			switch(level) {
				case 30 :
					mountainX = -0.1f;mountainZ = 0f;break;
				case 35 :
					mountainX = 0f;mountainZ = 0f;break;
				case 40 :
					mountainX = 0f;mountainZ = 0.1f;break;
			}
			puzzle = Instantiate((Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH+"FrogCount/Prefabs/"+nextQuestion["name"])) as GameObject,new Vector3(mountainX,3f,mountainZ),Quaternion.identity);
			puzzle.transform.SetParent(transform,false);
			applyColor(puzzle,Colors.Chocolate);
			userInput = 0;
		}

		/// <summary>
		/// Looks only at direct children: one named "Cube" is tinted, and any whose name contains
		/// "frog" gets hara in its second material slot. The materials array is a copy, so it is
		/// assigned back for the change to apply.
		/// </summary>
		private void applyColor(GameObject obj,Color c)
		{
			Transform t = obj.transform;
			foreach(Transform b in t) {
				if(b.gameObject.name == "Cube") {
					GameObject m = b.gameObject;
					m.GetComponent<MeshRenderer>().material.color = c;
				}else if(b.gameObject.name.Contains("frog")){
					MeshRenderer fr = b.gameObject.GetComponentInChildren<MeshRenderer>();
					Material[] mats = fr.materials;
					mats[1] = hara;
					fr.materials = mats;
				}
			}
		}

		/// <summary>
		/// Turns the model, not the camera: direction 1 to 4 gives yaw 0, 90, 180 and 270.
		/// </summary>
		public void RotateObject(int direction)
		{
			puzzle.transform.eulerAngles = new Vector3(0,(direction-1)*90,0);
		}

		public void SubmitAnswer(int count)
		{
			Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_SUBMIT, false);
			userInput = count;
			// Deactivate camera buttons
			for(int i = 0; i<4; i++) {
				cameraButtons[i].interactable = false;
			}
			cameraButtonsLabel.SetActive(false);
			// Show animation
			StartCoroutine(ShowAnswer());
		}

		private IEnumerator ShowAnswer()
		{
			OnClickAnswer();
			iTween.RotateTo(centerMainCamera, iTween.Hash("z",-70f,"time",1f));
			int ans = int.Parse(nextQuestion["ans"].ToString());
			answeredNum++;
			// The result goes out half a second into the one-second camera tilt, after answeredNum
			// is counted; a count equal to "ans" is reported as correct.
			yield return new WaitForSeconds(0.5f);
			yield return SubmitAnswer((userInput==ans), userInput.ToString());
		}

		/// <summary>
		/// Only the button sprites use direction; the camera is always reset to zero rotation,
		/// which is SwitchCamera's view 2.
		/// </summary>
		public void InitCamera(int direction)
		{
			Vector3 iv = new Vector3(0,0,0);
			for(int i = 0; i<4; i++) {
				if(direction == (i+1)) {
					// set button sprite to active image
					cameraButtons[i].image.sprite = cameraButtonActiveSprite;
				}else{
					// set button sprite to disable image
					cameraButtons[i].image.sprite = cameraButtonSprite;
				}
			}
			// set camera direction
			centerMainCamera.transform.eulerAngles = iv;
		}

		/// <summary>
		/// Directions 1 to 4 map to yaw -90, 0, 90 and 180, and any other value also to 180; the
		/// turn lasts the time set by ChangeTime.
		/// </summary>
		public void SwitchCamera(int direction)
		{
			float ry = 0f;
			switch(direction) {
				case 1:
					ry = -90f;break;
				case 2:
					ry = 0f;break;
				case 3:
					ry = 90f;break;
				case 4:
					ry = 180f;break;
				default:
					ry = 180f;break;
			}
			for(int i = 0; i<4; i++) {
				if(direction == (i+1)) {
					// set button sprite to active image
					cameraButtons[i].image.sprite = cameraButtonActiveSprite;
				}else{
					// set button sprite to disable image
					cameraButtons[i].image.sprite = cameraButtonSprite;
				}
				Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_CAMERA, false);
			}
			// set camera direction
			iTween.RotateTo(centerMainCamera, iTween.Hash("y",ry,"time",time));
		}
	}
}
