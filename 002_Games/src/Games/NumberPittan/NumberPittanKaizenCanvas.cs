/*
 * Holds inspector-assigned references to the canvas's lines, frames and jewels container objects,
 * and returns each one through its own getter.
 */
using UnityEngine;

namespace Games.NumberPittan
{
	public class NumberPittanKaizenCanvas : MonoBehaviour {
		[SerializeField] private GameObject linesCollection;
		[SerializeField] private GameObject framesCollection;
		[SerializeField] private GameObject jewelsCollection;
		

		public GameObject GetLinesCollection() {
			return linesCollection;
		}
		public GameObject GetFramesCollection() {
			return framesCollection;
		}
		public GameObject GetJewelsCollection() {
			return jewelsCollection;
		}
	}
}
