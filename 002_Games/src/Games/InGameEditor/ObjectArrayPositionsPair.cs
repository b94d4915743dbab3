/*
 * Keeps an editable list of position pairs as rows of PositionPairEditor spawned under a root
 * transform, and reports them to a listener as one flat Vector3 array. Rows are added either from
 * given values or by copying the row before, and each row calls back into this object on edit or
 * delete so it can renumber rows and raise OnPositionsUpdated. The content type set here is passed
 * to each row as it is created, so SetContentType must run before rows are added for them to
 * format that way. Update also moves focus between input fields with Tab.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Games.InGameEditor
{
	public class ObjectArrayPositionsPair : MonoBehaviour
	{
		[SerializeField]
		private GameObject prefabPositionEditor;
		[SerializeField]
		private Transform rootPositionEditor;
		[SerializeField]
		private Button buttonAddNewObject;
		[SerializeField]
		List<PositionPairEditor> positionPairEditors = new List<PositionPairEditor>();

		/// <summary>
		/// Set in Start and read in Update, so Tab handling relies on Start having run with an
		/// active EventSystem.
		/// </summary>
		private EventSystem eventSystem;
		private InputField.ContentType contentType;

		/// <summary>
		/// Receives the array from GetPositions after rows are added by OnAddNewObject, edited or
		/// deleted, and from Reset when asked.
		/// </summary>
		public UnityAction<Vector3[]> OnPositionsUpdated { get; set; }

		private void Start ()
		{
			eventSystem = EventSystem.current;
		}

		void Update ()
		{
			// Tab moves focus to the selectable to the right of the current one, sending a pointer
			// click first when it is an input field; with nothing to the right, focus wraps to the
			// first entry of Selectable.allSelectables.
			if ( Input.GetKeyDown ( KeyCode.Tab ) && eventSystem.currentSelectedGameObject != null )
			{
				Selectable next = eventSystem.currentSelectedGameObject.GetComponent<Selectable> ().FindSelectableOnRight ();
				if ( next != null )
				{
					InputField inputfield = next.GetComponent<InputField> ();
					if ( inputfield != null )
						inputfield.OnPointerClick ( new PointerEventData ( eventSystem ) );  

					eventSystem.SetSelectedGameObject ( next.gameObject, new BaseEventData ( eventSystem ) );
				}
				else
				{
					next = Selectable.allSelectables [ 0 ];
					eventSystem.SetSelectedGameObject ( next.gameObject, new BaseEventData ( eventSystem ) );
				}
			}
		}

		/// <summary>
		/// Only stored; rows created afterwards receive it, and existing rows keep their own.
		/// </summary>
		public void SetContentType ( InputField.ContentType type )
		{
			this.contentType = type;
		}

		/// <summary>
		/// Builds a row from explicit values without raising OnPositionsUpdated, so loading many
		/// rows produces no callback per row.
		/// </summary>
		public void AddNewObject ( Vector3 position, Vector3 targetPosition )
		{
			PositionPairEditor editor = GameObject.Instantiate ( prefabPositionEditor, Vector3.zero, Quaternion.identity ).GetComponent<PositionPairEditor> ();
			editor.transform.SetParent ( rootPositionEditor );
			editor.gameObject.SetActive ( true );
			editor.ObjectArrayPositionsPair = this;
			positionPairEditors.Add ( editor );
			// Labels are 1-based: the third row added shows 3.
			editor.SetTextIndex ( positionPairEditors.Count );
			// Moving the row to the front and then the add button to the front leaves the button
			// at the top with the newest row right below it, so rows appear in reverse index
			// order.
			editor.transform.SetAsFirstSibling ();
			buttonAddNewObject.transform.SetAsFirstSibling();
			editor.transform.localScale = Vector3.one;
			// Values are written after SetActive(true), so the row's OnEnable reset of its second
			// position cannot overwrite them.
			editor.SetInputFields ( position );
			editor.SetInputFields2 ( targetPosition );
			editor.SetContentType( contentType );
		}

		public void OnAddNewObject ()
		{
			PositionPairEditor editor = GameObject.Instantiate ( prefabPositionEditor, Vector3.zero, Quaternion.identity ).GetComponent<PositionPairEditor> ();
			editor.transform.SetParent ( rootPositionEditor );
			editor.gameObject.SetActive ( true );
			editor.ObjectArrayPositionsPair = this;
			positionPairEditors.Add ( editor );
			editor.SetTextIndex ( positionPairEditors.Count );
			editor.transform.SetAsFirstSibling ();
			buttonAddNewObject.transform.SetAsFirstSibling();
			editor.transform.localScale = Vector3.one;
			// Both fields of a new row take the first position of the row added before it, and the
			// first row starts at zero; with one row at (1,2,3), the second starts with (1,2,3) in
			// both fields.
			editor.SetInputFields ( (positionPairEditors.Count == 1) ? Vector3.zero : positionPairEditors [ positionPairEditors.Count - 2 ].GetPosition() );
			editor.SetInputFields2 ( (positionPairEditors.Count == 1) ? Vector3.zero : positionPairEditors [ positionPairEditors.Count - 2 ].GetPosition() );
			editor.SetContentType( contentType );

			if ( this.OnPositionsUpdated != null )
				this.OnPositionsUpdated.Invoke ( GetPositions () );
		}

		public void OnInputFieldsUpdated ()
		{
			if ( this.OnPositionsUpdated != null )
				this.OnPositionsUpdated.Invoke ( GetPositions () );
		}

		public void OnDeletedItem ( PositionPairEditor deleteCandidate )
		{
			positionPairEditors.Remove ( deleteCandidate );
			GameObject.Destroy ( deleteCandidate.gameObject );

			// Remaining rows are renumbered 1 to Count in list order so labels stay contiguous
			// after a removal.
			for ( int i = 0; i < positionPairEditors.Count; i++ )
			{
				PositionPairEditor positionEditor = positionPairEditors [ i ];
				positionEditor.SetTextIndex ( i + 1 );
			}

			if ( this.OnPositionsUpdated != null )
				this.OnPositionsUpdated.Invoke ( GetPositions () );
		}

		public Vector3[] GetPositions ()
		{
			// Rows are flattened as first then second position of each row in list order; two rows
			// give [r1.first, r1.second, r2.first, r2.second], and no rows give an empty array.
			Vector3[] newPos = new Vector3[positionPairEditors.Count * 2];
			int i = 0;
			for ( int j = 0; i < newPos.Length; j++ )
			{
				newPos [ i ] = positionPairEditors [ j ].GetPosition ();
				newPos [ i + 1 ] = positionPairEditors [ j ].GetPosition2 ();
				i += 2;
			}
			return newPos;
		}

		/// <summary>
		/// Destroys every row and empties the list; with shouldUpdate true the listener then
		/// receives an empty array.
		/// </summary>
		public void Reset ( bool shouldUpdate )
		{
			foreach ( PositionPairEditor positionEditor in positionPairEditors )
			{
				GameObject.Destroy ( positionEditor.gameObject );
			}
			positionPairEditors.Clear ();
			if ( shouldUpdate )
				OnPositionsUpdated.Invoke ( GetPositions () );
		}
	}
}
