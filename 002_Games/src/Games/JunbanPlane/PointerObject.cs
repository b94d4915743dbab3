/*
 * Moves the plane pointer toward the touch or mouse position in steps of about a third of a unit.
 * Before each step it raycasts ahead, so walls, older trail and out-of-order checkpoints stop it.
 * Roughly every unit of travel it records a Turn, drops a numbered cloud and closes a line segment
 * with a box collider, so the trail behind becomes a wall. Checkpoints named "1" to "n" must be
 * hit in order; each is swapped to its archived sprite, and the last starts
 * JunbanPlaneController.OnGoal. The turns list is shared with the controller, whose UndoBack
 * removes turns and lowers nextCheckPoint.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Games.JunbanPlane
{
	public static class TransformExtensions
	{
	    public static void LookAt2D(this Transform self, Transform target, Vector2 forward)
	    {
	        self.LookAt2D(target.position, forward);
	    }

	    /// <summary>
	    /// Rotates about the z axis so the given forward axis points at target. With target
	    /// directly to the right and forward up, atan2 gives 0°, and the rotation is -90°, which
	    /// turns the up axis to point right.
	    /// </summary>
	    public static void LookAt2D(this Transform self, Vector3 target, Vector2 forward)
	    {
	        float diffPoint = GetForwardDiffPoint(forward);
	        Vector3 forwardVec = target - self.position;
	        float lookAtZRot = Mathf.Atan2(forwardVec.y, forwardVec.x) * Mathf.Rad2Deg;
	        self.rotation = Quaternion.AngleAxis(lookAtZRot - diffPoint, Vector3.forward);
	    }

	    /// <summary>
	    /// Any forward other than up gets no offset.
	    /// </summary>
	    private static float GetForwardDiffPoint(Vector2 forward)
	    {
	        if (Vector2.up.Equals(forward)) return 90f;
	        if (Vector2.right.Equals(forward)) return 0f;
	        return 0f;
	    }
	}
	
	public class PointerObject : MonoBehaviour
	{
		public Vector3 mousePos = Vector3.zero;
		private const float collider_interval = 1f;
		private Vector3 screenToWorldPointPosition;
		private Vector3 objPos = Vector3.zero;
		private Vector3 dxy = Vector3.zero;
		private bool state = false;

		private int numOfCheckPoint;
		/// <summary>
		/// The number the next checkpoint to be taken must have; UndoBack lowers it when reverting
		/// one.
		/// </summary>
		public int nextCheckPoint = 1;
		private string goalCheckPointString;

		public string nextCheckPointString;
		private Vector3 prev = Vector3.zero;
		private RaycastHit hit;
		private string enteredHitName;
		private bool enteredHit = false;

		private bool gotNextHit = false;

		private GameObject kumoPrefabs;
		private Material transparentMaterial;
		private int colCount;
		private GameObject collider;
		private Transform lineColliders;

		/// <summary>
		/// Start of the trail segment in progress; the next cloud and the next line start are
		/// placed here.
		/// </summary>
		public Vector3 prevColliderPos;
		private float deltaCollider;

		private bool isCheckPoint;
		
		// Effect
		private bool selected;
		private LineRenderer line;
		private Vector3 lineColliderStartPos;
		private Vector3 lineColliderEndPos;
		private Transform child;


		/// <summary>
		/// One recorded step of the trail: where the pointer was, the cloud dropped for it, and the
		/// checkpoint taken during it, if any.
		/// </summary>
		public class Turn
		{
			public Vector3 position;
			public GameObject cloudCollider;
			public GameObject hitCheckPointCollider;
		}

		public IList<Turn> turns;

		void Start()
		{
			mousePos.x = 0;
			mousePos.y = 0;

			this.gotNextHit = false;
			this.enteredHit = false;

			this.nextCheckPoint = 1;
			this.nextCheckPointString = this.nextCheckPoint.ToString();

			this.objPos = new Vector3(100f, 100f, 0f);
			this.prevColliderPos = this.gameObject.transform.position;

			this.screenToWorldPointPosition = Camera.main.ScreenToWorldPoint(this.mousePos);

			this.prev = this.screenToWorldPointPosition;
			// z 26 is used throughout as the depth when converting screen points to world points.
			this.prev.z = 26;

			this.deltaCollider = 0f;
			
			this.kumoPrefabs = Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "JunbanPlane/Prefabs/junbanPlaneKumo") as GameObject;

			this.transparentMaterial = Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "JunbanPlane/Materials/TransparentLine") as Material;

			this.colCount = 0;
			
			// Clouds are parented under the sibling "lineColliders"; child 0 is the part scaled by
			// the touch effect.
			this.lineColliders = transform.parent.Find("lineColliders");
			
			child = transform.GetChild(0);
		}

		/// <summary>
		/// The first turn holds only the start position. It gives the trail a last turn to fill
		/// before any cloud exists, and gives undo a place to return to.
		/// </summary>
		public void ResetTurns(GameObject pointer)
		{
			Turn dummy = new Turn();
			dummy.position = pointer.transform.position;

			this.turns = new List<Turn>();
			this.turns.Add(dummy);
		}

		void Update()
		{
			// Movement stops while the controller is untouchable, at goal or in undo, and while
			// any of these named panels exists in the scene.
			if (!JunbanPlaneController.Instance.touchable || GameObject.Find("Pause") != null || GameObject.Find("Seikai") != null || GameObject.Find("CountdownPanel") != null || GameObject.Find("CharacterPanel") != null || JunbanPlaneController.Instance.isGoal || JunbanPlaneController.Instance.isUndo)
			{
				return;
			}
			
			// Effect
			if (selected && Input.touches.Length == 0)
			{
				child.localScale = Vector3.one;
				selected = false;
			}
			else if (!selected && Input.touches.Length != 0)
			{
				child.localScale = new Vector3(1.3f, 1.3f, 1.3f);
				selected = true;
			}

			// Every 10th frame, the pointer turns to face its last movement: the target is its own
			// position plus the offset from prev to the last world input position.
			if (Time.frameCount % 10 == 0)
			{
				Vector3 lookTarget = Vector3.zero;
				lookTarget.z = 26f;
				lookTarget.x = this.transform.position.x + (this.screenToWorldPointPosition.x - this.prev.x);
				lookTarget.y = this.transform.position.y + (this.screenToWorldPointPosition.y - this.prev.y);
				this.transform.LookAt2D(lookTarget, Vector2.up);
			}

			// Input is handled on even frames only.
			if (Time.frameCount % 2 == 0)
			{
				if (JunbanPlaneController.Instance.isQuestionLoadedWithNoInteraction)
				{
					if (Input.touches.Length != 0 || Input.GetMouseButtonDown(0))
					{
						JunbanPlaneController.Instance.isQuestionLoadedWithNoInteraction = false;
					}
					else
					{
						return;
					}
				}
				else if (JunbanPlaneController.Instance.isUndoWaitForInteraction)
				{
					if (Input.touches.Length != 0 || Input.GetMouseButtonDown(0))
					{
						JunbanPlaneController.Instance.isUndoWaitForInteraction = false;
					}
					else
					{
						this.mousePos = JunbanPlaneController.Instance.beforeUndoMousePosition;
						return;
					}
				}
				else
				{
					// 現在のマウスの位置
					this.mousePos = Input.mousePosition;
				}
					// Unity内の位置
					this.mousePos.z = 26f;
					this.screenToWorldPointPosition = Camera.main.ScreenToWorldPoint(this.mousePos);
					this.screenToWorldPointPosition.z = 0f;

					// ポインタの位置
					this.objPos = this.gameObject.transform.position;

					// ポインタからマウスの位置までの距離計算
					float dist = this.CalcDist(this.screenToWorldPointPosition, this.objPos);
					// Input closer than 0.5 or farther than 8 from the pointer, measured in x-y,
					// is ignored.
					if (dist > 8f || dist < 0.5f)
					{
						return;
					}

					// ポインタを動かす方向
					this.dxy = (this.screenToWorldPointPosition - this.objPos).normalized / 3f;

					// 少しずつポインタを動かす
					float now = 0f;
					// The loop steps until the covered distance passes dist, so it can overshoot
					// by one step; it ends early at the first blocked step.
					float distPerFrame = this.CalcDist(this.dxy, Vector3.zero);
					prev = this.objPos;

					while (now <= dist)
					{
						if (!this.TryToMovePointer(this.dxy))
						{
							break;
						}

						prev = this.objPos;
						this.objPos += this.dxy;
						now += distPerFrame;
						deltaCollider += distPerFrame;

						this.gameObject.transform.position = this.objPos;

						// Must run right after the move, while hit still holds this step's
						// raycast.
						NextHitProcessing();
						// A new turn is cut once more than collider_interval has been travelled
						// and the pointer is more than 0.3 from the segment start.
						if (deltaCollider > collider_interval && CalcDist(prevColliderPos, objPos) > 0.3f)
						{
							turns.Add(new Turn());
							turns[turns.Count - 1].position = this.gameObject.transform.position;

							// The open line is ended at prevColliderPos and given its box collider
							// before the next starts at the same point, so segments join end to
							// start.
							if (line != null)
							{
								line.SetPosition(1, prevColliderPos);
								lineColliderEndPos = prevColliderPos;
								AddColliderToLine();
								line = null;
							}
							
							if (line == null)
							{
								CreateLine();
							}
							
							line.SetPosition(0, prevColliderPos);
							lineColliderStartPos = prevColliderPos;

							this.GenerateCollider(prevColliderPos, distPerFrame);
							// The next segment starts at prev, one step back from the pointer's
							// current position.
							this.prevColliderPos = prev;
							deltaCollider = 0f;
						}
					}
			}
		}

		/// <summary>
		/// Returns false when the step would enter a blocking collider; the ray is cast from the
		/// camera through the next position, up to 100 units. A collider named "c" plus a number
		/// passes only when that number equals colCount, the newest cloud. The next checkpoint in
		/// order passes while state is true. Once a passable collider is entered, further hits on
		/// that same name also pass. Anything else blocks, including older clouds, line colliders
		/// and checkpoints out of order.
		/// </summary>
		private bool TryToMovePointer(Vector3 dxy)
		{
			bool result = true;

			Vector3 dp = this.objPos + dxy;
			Vector3 screenPos = Camera.main.WorldToScreenPoint(dp);
			Ray ray = Camera.main.ScreenPointToRay(screenPos);

			hit = new RaycastHit();

			if (Physics.Raycast(ray, out hit, 100f))
			{
				string name = hit.collider.gameObject.name;

				bool enterable = false;
				if (name.StartsWith("c"))
				{
					int n = int.Parse(name.Substring(1));
					enterable = (this.colCount == n);
				}

				if (this.state && name == this.nextCheckPointString)
				{
					this.gotNextHit = true;
				}
				else if (enterable)
				{
					// Colliderの1つ前のHitに入ったかどうかを判定
					this.enteredHit = true;
					this.enteredHitName = hit.collider.name;
				}
				else if (!(this.enteredHit && name == this.enteredHitName))
				{
					// 通れないCollider<Wall>に当たった場合はtrueを返さない => ポインタは動かない
					result = false;
				}

				// Moving from the entered collider onto another one that passes, or hitting
				// nothing, clears enteredHit, so that name is checked afresh next time.
				if (this.enteredHit && result && name != this.enteredHitName)
				{
					enteredHit = false;
				}
			}
			else if (enteredHit)
			{
				enteredHit = false;
			}

			return result;
		}

		/// <summary>
		/// colCount is raised before naming, so the newest cloud is "c" plus colCount, the only
		/// cloud TryToMovePointer lets through.
		/// </summary>
		private void GenerateCollider(Vector3 prev, float dist)
		{
			this.colCount++;
			
			collider = Instantiate(kumoPrefabs, new Vector3(prev.x, prev.y, 0f), Quaternion.identity);
			collider.transform.SetParent(this.lineColliders);
			collider.name = "c" + colCount.ToString();

			turns[turns.Count - 1].cloudCollider = collider;
			// Parenting the line to its cloud lets undo remove both by destroying the cloud.
			line.transform.SetParent(collider.transform);
			
			// Silenced for 0.1 s after a checkpoint, so the checkpoint sound plays without the
			// cloud sound.
			if (!isCheckPoint)
				Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_PIECE, false);
		}

		/// <summary>
		/// Acts on a checkpoint hit flagged by TryToMovePointer in the same step.
		/// </summary>
		private void NextHitProcessing()
		{
			if (this.gotNextHit)
			{
				if (hit.collider.name == nextCheckPointString)
				{
					// 次のチェックポイントをとったとき
					isCheckPoint = true;
					
					string spriteName = Const.DirPath.GAMEASSETS_DIR_PATH + "JunbanPlane/Sprites/junbanplane_" + hit.collider.name + "_archived";
					hit.transform.GetComponent<SpriteRenderer>().sprite = (Resources.Load<Sprite>(spriteName));
					turns[turns.Count - 1].hitCheckPointCollider = hit.collider.gameObject;

					// 一応<Hit>として扱う
					this.enteredHit = true;
					this.enteredHitName = hit.collider.name;

					this.nextCheckPoint++;
					this.nextCheckPointString = this.nextCheckPoint.ToString();
					Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_JUNBAN_GET_ITEM, false);

					StartCoroutine(IsNotCheckPoint());
				}

				// goalCheckPointString is the checkpoint count, and gotNextHit is set only for the
				// next number in order. So with 5 checkpoints, OnGoal starts only when "5" is
				// taken after "1" to "4".
				if (hit.collider.name == goalCheckPointString)
				{
					// ゴールの処理：次の問題を表示してもらう必要がある
					StartCoroutine(JunbanPlaneController.Instance.OnGoal());
				}

				this.gotNextHit = false;
			}
		}

		private IEnumerator IsNotCheckPoint()
		{
			yield return new WaitForSeconds(0.1f);
			isCheckPoint = false;
		}

		/// <summary>
		/// Distance in the x-y plane only; z is ignored.
		/// </summary>
		private float CalcDist(Vector3 p1, Vector3 p2)
		{
			float dist = Mathf.Pow(p1.x - p2.x, 2) + Mathf.Pow(p1.y - p2.y, 2);
			return Mathf.Sqrt(dist);
		}

		public void SetState(bool state)
		{
			this.state = state;
		}

		/// <summary>
		/// Checkpoints are named "1" to n, so the goal is the one named n.
		/// </summary>
		public void SetNumOfCheckPoint(int n)
		{
			this.numOfCheckPoint = n;
			this.goalCheckPointString = "" + n;
		}

		/// <summary>
		/// Each segment line is 0.1 wide in world space and drawn with the transparent material
		/// loaded in Start.
		/// </summary>
		private void CreateLine()
		{
			line = new GameObject("Line").AddComponent<LineRenderer>();
			line.material = transparentMaterial;
			line.positionCount = 2;
			line.startWidth = 0.1f;
			line.endWidth = 0.1f;
			line.useWorldSpace = true;
		}

		/// <summary>
		/// Sizes the box to the segment's length, 0.4 wide, and centers it on the midpoint. The
		/// angle is atan(|dy| / |dx|) in degrees, made negative when the segment runs up-left or
		/// down-right. For example, (0,0) to (1,1) gives 45°, (1,0) to (0,1) gives -45°, and a
		/// vertical segment gives 90° through an infinite ratio. Equal endpoints give 0/0, which is
		/// NaN, and the box is left unrotated.
		/// </summary>
		private void AddColliderToLine()
		{
			BoxCollider lineCollider = new GameObject("Collider").AddComponent<BoxCollider>();
			lineCollider.transform.parent = line.transform;

			float lineLength = Vector3.Distance(lineColliderStartPos, lineColliderEndPos);
			lineCollider.size = new Vector3(lineLength, 0.4f, 1f);

			Vector3 midPoint = (lineColliderStartPos + lineColliderEndPos) / 2f;
			lineCollider.transform.position = midPoint;
			
			float angle = Mathf.Abs(lineColliderStartPos.y - lineColliderEndPos.y) / Mathf.Abs(lineColliderStartPos.x - lineColliderEndPos.x);

			if ((lineColliderStartPos.y < lineColliderEndPos.y && lineColliderStartPos.x > lineColliderEndPos.x)
				|| (lineColliderEndPos.y < lineColliderStartPos.y && lineColliderEndPos.x > lineColliderStartPos.x))
			{
				angle *= -1;
			}

			if (!float.IsNaN(angle))
			{
				angle = (180 / Mathf.PI) * Mathf.Atan(angle);
				lineCollider.transform.Rotate(0f, 0f, angle);
			}
		}
	}
}
