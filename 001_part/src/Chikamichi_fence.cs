/*
 * Disables this fence when it touches a collider named road under a different parent, after waking
 * its rigidbody at start.
 */
using UnityEngine;
[System.Serializable]
public class Chikamichi_fence : MonoBehaviour {
	public virtual void Start() {
GetComponent<Rigidbody>().WakeUp();
}
	public virtual void Update() {
}
	public virtual void OnTriggerEnter(Collider col) {
// A road sharing this fence's parent is ignored; only another parent's road hides it.
if (col.transform.parent != transform.parent && col.gameObject.name == "road")
{gameObject.SetActive(false);
}}
	public virtual void Main() {
}
}
