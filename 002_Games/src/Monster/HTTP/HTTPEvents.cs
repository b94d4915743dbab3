/*
 * Callbacks for HTTP completion with text or sprite, and failure with a timeout flag.
 */
namespace Monster.HTTP
{
	using UnityEngine;
	public delegate void FinishedDelegate(string data);
	public delegate void FinishedSpriteDelegate(Sprite sprite);
	public delegate void FailedDelegate(string error, bool timeout);
}
