/*
 * Snaps a RectTransform onto its anchor point at unit scale, either zeroing sizeDelta or keeping
 * the current size.
 */
using UnityEngine;

public class PositionInitilazer {

	public void FixedCenter( RectTransform rect ) {
		rect.anchoredPosition3D = Vector3.zero;
		rect.sizeDelta = Vector3.zero;
		rect.localScale = Vector3.one;
	}
	public void FixedCenterKeepSize( RectTransform rect ) {
		rect.anchoredPosition3D = Vector3.zero;
		rect.localScale = Vector3.one;
	}
}
