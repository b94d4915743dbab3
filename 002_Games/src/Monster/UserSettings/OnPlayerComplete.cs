/*
 * Callback receiving five appearance choices as strings: skin, eye, colour, hat, hat colour.
 */
namespace Monster.UserSettings
{
	public delegate void OnPlayerComplete(string skinNum, string eyeNum, string colorNum, string hatNum, string hatColorNum);
}
