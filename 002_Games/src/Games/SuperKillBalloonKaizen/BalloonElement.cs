/*
 * One grid cell, whose state is which child objects are active: balloon, rock, static bomb, a
 * placed arrow or bomb, and hover previews. Pointer events preview, place and pick up arrows and
 * bombs through the shared floating Arrow and Bomb, adjusting the controller's counts. A 2D
 * trigger reacts to whatever enters: a balloon pops, a rock deactivates objects that have a
 * BoxCollider2D, and a bomb explodes. HideAll clears every state child except the explosion.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Const;

namespace Games.SuperKillBalloonKaizen
{
	public class BalloonElement : MonoBehaviour
	{
		/*--SerializeField--*/
		public GameObject ArrowOnFloor;
		public GameObject BombOnFloor;
		public GameObject Balloon;
		public GameObject BalloonSmile;
		public GameObject BalloonBroken;
		public GameObject BalloonPan;
		public GameObject Arrow;
		public GameObject Bomb;
		public GameObject StaticBomb;
		public GameObject Rock;
		public Animator Explotion;
		public CircleCollider2D CircleCollider;
		public UnityEngine.EventSystems.EventTrigger eventTrigger;

		public float Rotation;

		[HideInInspector] public SuperKillBalloonController controller;
		[HideInInspector] public Arrow arrow;
		[HideInInspector] public Bomb bomb;

		/*--Public method--*/
		public void HideAll()
		{
			ArrowOnFloor.SetActive(false);
			BombOnFloor.SetActive(false);
			Balloon.SetActive(false);
			BalloonSmile.SetActive(false);
			BalloonBroken.SetActive(false);
			BalloonPan.SetActive(false);
			Arrow.SetActive(false);
			Bomb.SetActive(false);
			StaticBomb.SetActive(false);
			Rock.SetActive(false);
		}

		/*--Event method--*/
		public void OnPointerEnter()
		{
			// Previews show only on free cells (no balloon, static bomb or rock). A held arrow
			// takes precedence over a held bomb.
			if (controller.IsActiveArrow() && !Balloon.activeSelf && 
				!StaticBomb.activeSelf && !Rock.activeSelf)
			{
				ArrowOnFloor.SetActive(true);
			}
			else if (controller.IsActiveBomb() && !Balloon.activeSelf && 
				!StaticBomb.activeSelf && !Rock.activeSelf)
			{
				BombOnFloor.SetActive(true);
			}
		}

		public void OnPointerExit()
		{
			ArrowOnFloor.SetActive(false);
			BombOnFloor.SetActive(false);
		}

		public void OnPointerDown()
		{
			// Picking up a placed item leaves the counts alone, because that item was already paid
			// for when it was placed. controller.waiting allows only one item in hand at a time.
			if (Arrow.activeSelf && !controller.IsActiveArrow() && !controller.waiting)
			{
				//描かれている矢印をタップしたら
				//仮想の矢印を引き継ぎ
				ArrowOnFloor.SetActive(true);
				Arrow.SetActive(false);
			    // Carries the placed arrow's angle into the floating arrow so dropping it again
			    // keeps its direction.
			    arrow.Rotation = Rotation;
                arrow.IsNew = false;
                arrow.gameObject.SetActive(true);

                controller.waiting = true;

                controller.EnabledArrowBtn();
                controller.EnabledGoBtn();
                Singleton<AudioManager>.Instance.PlaySE(AudioName.SE_OTHER);
			}
			else if (Bomb.activeSelf && !controller.IsActiveBomb() && !controller.waiting)
			{
				//描かれている爆弾をタップしたら
				//仮想の爆弾を引き継ぎ
				BombOnFloor.SetActive(true);
				Bomb.SetActive(false);
                bomb.IsNew = false;
                bomb.gameObject.SetActive(true);

                controller.waiting = true;

                controller.EnabledBombBtn();
                controller.EnabledGoBtn();
                Singleton<AudioManager>.Instance.PlaySE(AudioName.SE_OTHER);

            }
		}

		public void OnPointerClick(){
		    //矢印を配置
		    OnDrop();
		}

		/// <summary>
		/// Dropping on a cell that already holds an arrow or bomb gives that item back to its count
		/// before placing the new one; blocked cells accept nothing, but the held item is still
		/// released and counted back.
		/// </summary>
		public void OnDrop()
		{
			// The IsNew and reused branches below run identical steps.
			if (controller.IsActiveArrow())
			{

				if (arrow.IsNew)
				{
						if (!Balloon.activeSelf && !StaticBomb.activeSelf && !Rock.activeSelf)
						{
							// Overwriting refunds the old item. For example, dropping an arrow on
							// a cell holding a bomb hides the bomb, adds 1 to the bomb count and
							// shows the arrow at the held angle.
							if (Arrow.activeSelf) controller.ChangeArrowCount(+1);
							else if (Bomb.activeSelf)
							{
								Bomb.SetActive(false);
								controller.ChangeBombCount(+1);
							}
							Arrow.SetActive(true);
							Rotation = arrow.Rotation;
							this.Arrow.transform.localRotation = Quaternion.Euler(0, 0, Rotation);

						}
				}
				else
				{

						if (!Balloon.activeSelf && !StaticBomb.activeSelf && !Rock.activeSelf)
						{
							if (Arrow.activeSelf) controller.ChangeArrowCount(+1);
							else if (Bomb.activeSelf)
							{
								Bomb.SetActive(false);
								controller.ChangeBombCount(+1);
							}
							Arrow.SetActive(true);
							Rotation = arrow.Rotation;
							this.Arrow.transform.localRotation = Quaternion.Euler(0, 0, Rotation);
						}	
					
				}
				// Placement happens only on unblocked cells, so this refund and the placement
				// above never both apply to one drop.
				if (Balloon.activeSelf || StaticBomb.activeSelf || Rock.activeSelf) controller.ChangeArrowCount(+1);
				// Releases the held arrow: it clears the preview and the floating arrow, ends
				// waiting and refreshes all buttons.
				ArrowOnFloor.SetActive(false);
				arrow.IsNew = false;
				arrow.gameObject.SetActive(false);

				controller.waiting = false;

				controller.EnabledArrowBtn();
				controller.EnabledBombBtn();
				controller.EnabledGoBtn();
				controller.TutorialStop();

				Singleton<AudioManager>.Instance.PlaySE(AudioName.SE_CUBE_PITA);

				// In the tutorial, a cell stops taking pointer events after its first drop.
				if (controller.IsTutorial())
				{
					eventTrigger.enabled = false;
				}
			}
			else if (controller.IsActiveBomb())
			{

				// Mirrors the arrow branch, but a bomb has no angle to copy.
				if (bomb.IsNew)
				{
						if (!Balloon.activeSelf && !StaticBomb.activeSelf && !Rock.activeSelf)
						{
							if (Bomb.activeSelf) controller.ChangeBombCount(+1);
							else if (Arrow.activeSelf)
							{
								Arrow.SetActive(false);
								controller.ChangeArrowCount(+1);
							}
							Bomb.SetActive(true);
						}
				}
				else
				{
						if (!Balloon.activeSelf && !StaticBomb.activeSelf && !Rock.activeSelf)
						{
							if (Bomb.activeSelf) controller.ChangeBombCount(+1);
							else if (Arrow.activeSelf)
							{
								Arrow.SetActive(false);
								controller.ChangeArrowCount(+1);
							}
							Bomb.SetActive(true);
						}	
					
				}
				if (Balloon.activeSelf || StaticBomb.activeSelf || Rock.activeSelf) controller.ChangeBombCount(+1);
				BombOnFloor.SetActive(false);
				bomb.IsNew = false;
				bomb.gameObject.SetActive(false);

				controller.waiting = false;

				controller.EnabledBombBtn();
				controller.EnabledArrowBtn();
				controller.EnabledGoBtn();	
				controller.TutorialStop();

				Singleton<AudioManager>.Instance.PlaySE(AudioName.SE_CUBE_PITA);
				if (controller.IsTutorial())
				{
					eventTrigger.enabled = false;
				}



			}
		}

		public void OnPointerUp() {
			if (!controller.IsSelectingElement()) {
	           	controller.OnDropInEmptyArea();
			}
	    }

		//風船と石とダブルタップの爆弾のイベント
		private void OnTriggerEnter2D(Collider2D other)
		{
			// Reactions are checked in a fixed priority: balloon, then rock, then bomb. Only one
			// runs per entry.
			if (Balloon.activeSelf)
			{
				StartCoroutine(StartBalloonAnimation());
			}
			else if (Rock.activeSelf)
			{
				//BoxCollider2Dを持っているのはサイレンなので
				//BoxCollider2Dを持っていれば消去
				if(other.GetComponent<BoxCollider2D>() != null) {
					other.gameObject.SetActive(false);
					Singleton<AudioManager>.Instance.PlaySE(AudioName.SE_STONE);
				}
			}
			else if ((Bomb.activeSelf || StaticBomb.activeSelf))
			{
				this.BombAnimation();
			}
		}

		/// <summary>
		/// Shows the pan sprite for 0.3 s, then the broken one. HideAll also removes any item
		/// placed on the cell.
		/// </summary>
		private IEnumerator StartBalloonAnimation()
		{
			Singleton<AudioManager>.Instance.PlaySE(AudioName.SE_BALLOON);
			this.HideAll();
			BalloonPan.SetActive(true);
			yield return new WaitForSeconds(0.3f);
			this.HideAll();
			BalloonBroken.SetActive(true);
		}

		private void BombAnimation()
		{
			Singleton<AudioManager>.Instance.PlaySE(AudioName.SE_BAKUDAN_DOKAAAN);
			this.HideAll();
			Explotion.gameObject.SetActive(true);
			Explotion.GetComponent<RectTransform>().sizeDelta = GetComponent<RectTransform>().sizeDelta;
			// The explosion is sized to the cell, moved to the cell's parent and drawn last, so it
			// renders above neighbouring cells and HideAll no longer reaches it.
			Explotion.transform.SetParent(transform.parent);
			Explotion.transform.SetAsLastSibling();
			// gridColumn values of 25, 36 and 49 pick the matching trigger; any other value sets
			// no trigger.
			switch (controller.gridColumn)
			{
				case 25:
					Explotion.SetTrigger("Explotion5×5");
					break;
				case 36:
					Explotion.SetTrigger("Explotion6×6");
					break;
				case 49:
					Explotion.SetTrigger("Explotion7×7");
					break;
			}
		}

		public void Failed()
		{
			// Replaces whatever the cell shows with the smiling balloon alone.
			this.HideAll();
			this.BalloonSmile.SetActive(true);
		}
				
	}
}
