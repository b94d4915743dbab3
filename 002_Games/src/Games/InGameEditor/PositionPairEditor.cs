/*
 * Extends the single-position row with a second Vector3 and sends edit and delete events to an
 * ObjectArrayPositionsPair owner instead of ObjectArrayPositions.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Games.InGameEditor
{
	public class PositionPairEditor : PositionEditor
	{
		[SerializeField]
		private InputField inputFieldX2;
		[SerializeField]
		private InputField inputFieldY2;
		[SerializeField]
		private InputField inputFieldZ2;

		[SerializeField]
		public ObjectArrayPositionsPair ObjectArrayPositionsPair { get; set; }

		/// <summary>
		/// Each enable resets only the second position to zero; the owner writes values after
		/// activating the row so they are kept.
		/// </summary>
		void OnEnable ()
		{
			inputFieldX2.text = "0";
			inputFieldY2.text = "0";
			inputFieldZ2.text = "0";
		}

		/// <summary>
		/// Same formatting rule as SetInputFields, applied to the second set of fields.
		/// </summary>
		public void SetInputFields2 ( Vector3 position )
		{
			if ( contentType == InputField.ContentType.DecimalNumber )
			{
				inputFieldX2.text = string.Empty + position.x.ToString ( "n5" );
				inputFieldY2.text = string.Empty + position.y.ToString ( "n5" );
				inputFieldZ2.text = string.Empty + position.z.ToString ( "n5" );
			}
			else
			{
				inputFieldX2.text = string.Empty + position.x;
				inputFieldY2.text = string.Empty + position.y;
				inputFieldZ2.text = string.Empty + position.z;
			}
		}

		/// <summary>
		/// Parses like GetPosition, giving zero for any field that fails to parse.
		/// </summary>
		public Vector3 GetPosition2 ()
		{
			float x = 0, y=0, z=0;
			float.TryParse ( inputFieldX2.text, out x );
			float.TryParse ( inputFieldY2.text, out y );
			float.TryParse ( inputFieldZ2.text, out z );

			return new Vector3 ( x, y, z );
		}

		public override void OnEndEdit ()
		{
			ObjectArrayPositionsPair.OnInputFieldsUpdated ();
		}

		public override void OnEditorDeleted ()
		{
			ObjectArrayPositionsPair.OnDeletedItem ( this );
		}
	}
}
