/*
 * Handles one cell of a one-stroke path puzzle. Each cell reads its row and column from its object
 * name and treats the controller's selectedBtns list as the path. Entering a cell while dragging
 * extends the path if the cell is next to the last one and any numbered checkpoint comes in order.
 * Entering or clicking a cell already on the path cuts the path back to it. Each added cell draws
 * a line from the previous cell, and the controller checks for a finished path after every
 * addition.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SuperOneStrokeButton : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler
{
	public bool isStart;
	public bool isGoal;
	public bool isNumbered;
	public int number;
	public bool isDisabled;

	bool isSelected;
	public Image lightImage;

	int x, y;

	SuperOneStrokeController controller;

	LineRenderer line;

	void Awake()
	{
		controller = FindObjectOfType<SuperOneStrokeController>();

		line = gameObject.AddComponent<LineRenderer>();
		line.positionCount = 2;
		line.material = controller.linematerial;
		line.enabled = false;

		isSelected = false;
		isDisabled = false;

		lightImage = gameObject.transform.Find("Light_Image").GetComponentInChildren<Image>();
		// The light image sits 2 units lower in z than the cell, and the path lines sit at z - 1,
		// between the two.
		lightImage.gameObject.transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z - 2);

		// The name must be "row-column". For example, "3-5" gives y 3 and x 5, and int.Parse
		// throws on any other form.
		string[] s = gameObject.transform.name.Split('-');

		y = int.Parse(s[0]);
		x = int.Parse(s[1]);
	}

	public void OnPointerClick (PointerEventData eventData)
	{
		if (isSelected && controller.isPlaying)
			OnBacked ();
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		// The start cell takes the pointer unpressed too: a press over it brings no new enter.
		if (controller.isPlaying && (controller.isDragging || isStart)) {
			// No cell other than the start can open an empty path.
			if (controller.selectedBtns.Count < 1 && !isStart)
				return;
			if (!isSelected && IsConnectedLast())
				OnSelected ();
			else if (isSelected)
				OnBacked ();
		}
	}

	void OnSelected()
	{
		if (controller.selectedBtns.Count > 0)
		{
			SuperOneStrokeButton last = controller.selectedBtns.Last ();
			RenderLine (last);
		}

		isSelected = true;

		controller.selectedBtns.Add(this);

		if (isNumbered)
			controller.numberChecked = number;

		if (controller.IsCorrect())
		{
			controller.isPlaying = false;
			StartCoroutine(controller.Correct());
		}
  }

	void OnBacked()
	{
		// For example, with a path of A, B, C, D, backing to B gives index 1 and tail 3. C and D
		// are removed, their lines are hidden and numberChecked drops for each numbered one. B
		// stays selected and is now last. Backing to the last cell does nothing.
		int currentIndex = controller.selectedBtns.IndexOf (this);
		int tail = controller.selectedBtns.Count - 1;

		if (currentIndex < tail)
		{
			List<SuperOneStrokeButton> backedBtns = controller.selectedBtns.GetRange (currentIndex+1, tail-currentIndex);
			foreach (SuperOneStrokeButton backed in backedBtns)
			{
				if (backed.isNumbered)
					controller.numberChecked--;
				
				RemoveLine (backed);
				backed.isSelected = false;
			}
			controller.selectedBtns.RemoveRange(currentIndex + 1, tail - currentIndex);
		}
	}

	public void OnRelease()
	{
		RemoveLine (this);
		isSelected = false;
	}

	bool IsConnectedLast()
	{
		if(controller.selectedBtns.Count < 1)
			return true;
		
		SuperOneStrokeButton last = controller.selectedBtns.Last ();

		// Checkpoints must come in order. With numberChecked at 0, cell n1 passes but n2 is
		// refused, since 2 - 0 >= 2.
		if (isNumbered && number - controller.numberChecked >= 2)
			return false;
		
		// Only the four orthogonal neighbours of the last cell count; diagonal steps are refused.
		if (last.x == x + 1 && last.y == y)
			return true;
		else if (last.x == x - 1 && last.y == y)
			return true;
		else if (last.x == x && last.y == y + 1)
			return true;
		else if (last.x == x && last.y == y - 1)
			return true;
		
		return false;
	}

	void RenderLine(SuperOneStrokeButton last)
	{
		line.enabled = true;
		Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_PIECE);
		line.startWidth = 0.1f;
		line.endWidth = 0.1f;

		// The line lives on this cell's renderer and runs from the previous cell to this one.
		// RemoveLine hides it on the cell that owns it.
		line.SetPosition (0, new Vector3 (last.gameObject.transform.position.x, last.gameObject.transform.position.y, last.gameObject.transform.position.z - 1));
		line.SetPosition (1, new Vector3 (gameObject.transform.position.x, gameObject.transform.position.y, gameObject.transform.position.z - 1));
	}

	void RemoveLine (SuperOneStrokeButton last)
	{
		last.line.enabled = false;
	}
}
