/// <summary>
/// The finger movement that GestureHint shows.
/// </summary>
public enum GestureTypes
{
	Tap,
	Slide,
	Turn
}
