/*
 * Passes an animation's milestones on to the object's owner, together with the cell data and
 * pattern sprite stored on it. Each setter fills one callback slot and replaces any earlier one.
 * Each On method hands this instance to the matching slot and does nothing when that slot is
 * empty.
 */
namespace Games.ColorfulPallete
{
	using UnityEngine;
	using UnityEngine.Events;

	public class ColorfulPaletteSplashPaletteAnimation : MonoBehaviour
	{
		[SerializeField] private Animator animator;

		public CellBlockData cellBlockData { get; private set; }
		public Sprite pattern { get; private set; }

		private UnityAction<ColorfulPaletteSplashPaletteAnimation> onSplashAnimationEndedCallback;
		private UnityAction<ColorfulPaletteSplashPaletteAnimation> onAnimationFinallyEndedCallback;
		private UnityAction<ColorfulPaletteSplashPaletteAnimation> onUnselectBorderCallback;

		/// <summary>
		/// Both values are only stored here, so callback receivers can read them back from the
		/// instance they are passed.
		/// </summary>
		public void SetCellBlockDataAndPattern(CellBlockData data, Sprite pattern)
		{
			this.cellBlockData = data;
			this.pattern = pattern;
		}

		public void SetSplashEndedCallback(UnityAction<ColorfulPaletteSplashPaletteAnimation> callback)
		{
			this.onSplashAnimationEndedCallback = callback;
		}

		public void SetAnimationFinallyEndedCallback(UnityAction<ColorfulPaletteSplashPaletteAnimation> callback)
		{
			this.onAnimationFinallyEndedCallback = callback;
		}

		public void SetUnselectBorderCallback(UnityAction<ColorfulPaletteSplashPaletteAnimation> callback)
		{
			this.onUnselectBorderCallback = callback;
		}

		public void OnAnimationFinallyEnded()
		{
			if (this.onAnimationFinallyEndedCallback != null)
			{
				this.onAnimationFinallyEndedCallback.Invoke(this);
			}
		}

		public void OnSplashAnimationEnded()
		{
			if (this.onSplashAnimationEndedCallback != null)
			{
				this.onSplashAnimationEndedCallback.Invoke(this);
			}
		}

		public void OnUnselectBorder()
		{
			if (this.onUnselectBorderCallback != null)
			{
				this.onUnselectBorderCallback.Invoke(this);
			}
		}

		public Animator GetAnimator()
		{
			return this.animator;
		}
	}
}
