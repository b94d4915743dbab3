/*
 * Edits a single Vector3 through three input fields, writing values as unformatted text, reading
 * them back by parsing with zero on failure, and raising an optional callback when editing ends.
 */
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Games.InGameEditor
{
	public class Vector3Editor : MonoBehaviour
	{
		[SerializeField]
		private InputField inputFieldX;
		[SerializeField]
		private InputField inputFieldY;
		[SerializeField]
		private InputField inputFieldZ;

		[SerializeField]
		public UnityAction onEndEdit { get; set; }

		public void SetInputFields ( Vector3 position )
		{
			inputFieldX.text = string.Empty + position.x;
			inputFieldY.text = string.Empty + position.y;
			inputFieldZ.text = string.Empty + position.z;
		}

		public virtual void OnEndEdit ()
		{
			if ( this.onEndEdit != null )
				onEndEdit.Invoke ();
		}

		public Vector3 GetVector3 ()
		{
			float x = 0, y=0, z=0;
			float.TryParse ( inputFieldX.text, out x );
			float.TryParse ( inputFieldY.text, out y );
			float.TryParse ( inputFieldZ.text, out z );

			return new Vector3 ( x, y, z );
		}
	}
}
