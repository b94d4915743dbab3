/*
 * Loading animation of three blocks on the four corners at ±55 that take turns sliding into the
 * empty corner. Animate takes the last block in the list, moves it with Move, then rotates it to
 * the front of the list, so list order follows the order of moves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LoadingBlocks : MonoBehaviour
{
	[SerializeField]
	private List<Transform> blocks;
	[SerializeField]
	private float stutter;
	[SerializeField]
	private float speed;
	[SerializeField]
	private float wait;

	private int cycle;
	private Transform block;

	private void OnEnable()
	{
		StartCoroutine(Animate());
	}

	private IEnumerator Animate()
	{
		// Positions are set by list index, so whatever order the list was left in, index 2 sits
		// beside the empty corner (-55, -55) and cycle 0 is valid again.
		blocks[0].localPosition = new Vector3(-55, 55, 0);
		blocks[1].localPosition = new Vector3(55, 55, 0);
		blocks[2].localPosition = new Vector3(55, -55, 0);
		int cycle = 0;
		yield return new WaitForFixedUpdate();

		while (gameObject.activeSelf) {
			block = blocks[2];
			// Cycles 0 to 3 move the block left, down, right and up, each time into the corner the
			// previous move left empty.
			if (cycle == 0) {
				yield return Move(true, true);
			}
			else if (cycle == 1) {
				yield return Move(false, true);
			}
			else if (cycle == 2) {
				yield return Move(true, false);
			}
			else {
				yield return Move(false, false);
			}
			yield return new WaitForSeconds(wait);
			blocks.RemoveAt(2);
			blocks.Insert(0, block);
			if (++cycle == 4) {
				cycle = 0;
			}
		}
	}

	private IEnumerator Move(bool horizontal, bool negative, bool small = false)
	{
		if (!small) {
			// A 10-unit wind-up in the opposite direction at half speed comes first; with the
			// 120-unit main move the net travel is 110, one corner to the next.
			yield return Move(horizontal, !negative, true);
		}
		Vector3 position = block.localPosition;
		float current = horizontal ? position.x : position.y;
		float totalMovement = small ? 10 : 120;
		float moveAmount = (small ? speed * 0.5f : speed) * (negative ? -1 : 1);
		float currentMovement = 0;
		while (currentMovement < totalMovement) {
			float move = Time.fixedDeltaTime * moveAmount;
			currentMovement += Mathf.Abs(move);
			if (horizontal) {
				position.x = position.x += move;
			}
			else {
				position.y = position.y += move;
			}
			block.localPosition = position;
			yield return new WaitForFixedUpdate();
		}
		if (horizontal) {
			// Rounds off the fraction left when the last fixed step passes the target distance.
			position.x = Mathf.RoundToInt(position.x);
		}
		else {
			position.y = Mathf.RoundToInt(position.y);
		}
		block.localPosition = position;
	}
}
