/*
 * Edits one Vector3 through three input fields as a row in a list, forwarding edit, delete and
 * reorder events to its owning ObjectArrayPositions. Values are written as text formatted by the
 * content type and read back by parsing, with a field that fails to parse reading as zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Games.InGameEditor
{
	public class PositionEditor : MonoBehaviour
	{
		[SerializeField]
		private Text textIndex;
		[SerializeField]
		private InputField inputFieldX;
		[SerializeField]
		private InputField inputFieldY;
		[SerializeField]
		private InputField inputFieldZ;
		[SerializeField]
		protected InputField.ContentType contentType = InputField.ContentType.DecimalNumber;

		[SerializeField]
		public ObjectArrayPositions ObjectArrayPositions { get; set; }

		public void SetContentType ( InputField.ContentType type )
		{
			contentType = type;
		}

		/// <summary>
		/// With DecimalNumber the "n5" format writes five decimals plus culture group separators;
		/// float.TryParse in GetPosition accepts group separators, so these strings read back.
		/// </summary>
		public void SetInputFields ( Vector3 position )
		{
			if ( contentType == InputField.ContentType.DecimalNumber )
			{
				inputFieldX.text = string.Empty + position.x.ToString ( "n5" );
				inputFieldY.text = string.Empty + position.y.ToString ( "n5" );
				inputFieldZ.text = string.Empty + position.z.ToString ( "n5" );
			}
			else
			{
				inputFieldX.text = string.Empty + position.x;
				inputFieldY.text = string.Empty + position.y;
				inputFieldZ.text = string.Empty + position.z;
			}
		}

		/// <summary>
		/// Moves this row in the owner first and then notifies it, so listeners see the new order.
		/// </summary>
		public void ChangeIndex ( bool isUp )
		{
			this.ObjectArrayPositions.ChangeIndex ( this, isUp );
			ObjectArrayPositions.OnInputFieldsUpdated ();
		}

		public void SetTextIndex ( int index )
		{
			textIndex.text = string.Empty + index ;
		}

		public virtual void OnEndEdit ()
		{
			ObjectArrayPositions.OnInputFieldsUpdated ();
		}

		public virtual void OnEditorDeleted ()
		{
			ObjectArrayPositions.OnDeletedItem ( this );
		}

		/// <summary>
		/// TryParse sets its out value to zero on failure, so an empty or invalid field contributes
		/// 0 to that axis.
		/// </summary>
		public Vector3 GetPosition ()
		{
			float x = 0, y=0, z=0;
			float.TryParse ( inputFieldX.text, out x );
			float.TryParse ( inputFieldY.text, out y );
			float.TryParse ( inputFieldZ.text, out z );

			return new Vector3 ( x, y, z );
		}
	}

}
