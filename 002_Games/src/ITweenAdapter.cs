/*
 * Plays UI tweens through iTween and routes each tween's completion back to this singleton's own
 * GameObject. Run adds the completion keys to the caller's Hashtable and dispatches on RunType.
 * When a callback is given, Run stores it with the animated object in oncompleteparams, and
 * FinAnimationWithCallback later unpacks it and calls it. The sequence methods build argument
 * tables and call Run, nesting later steps inside completion callbacks. Steps started outside a
 * callback run at the same time.
 */
using UnityEngine;
using System.Collections;
using System;

public class ITweenAdapter : Singleton<ITweenAdapter> {

	public enum RunType {
		ScaleTo,
		ColorTo,
		MoveTo,
		MoveBy,
		RotateTo,
	};
	/// <summary>
	/// Run adds keys to args in place, and Hashtable.Add throws on a duplicate key. So args must
	/// not already hold oncompletetarget, oncomplete or oncompleteparams, and each table can go
	/// through Run only once.
	/// </summary>
	public void Run( RunType type, GameObject target, Hashtable args, Action<GameObject> callback ) {
		// iTween sends the completion message to this object rather than to target, which is why
		// the handlers live here.
		args.Add ("oncompletetarget", this.gameObject);
		if ( callback == null ) {
			// With no callback, completion lands in FinAnimation, which does nothing further.
			args.Add ("oncomplete", "FinAnimation");
		} else {
			args.Add ("oncomplete", "FinAnimationWithCallback");
			// The callback and the target travel together so that the handler can pass the
			// animated object back as sender.
			Hashtable completeArgs = new Hashtable();
			completeArgs.Add("callback", callback);
			completeArgs.Add("sender", target);
			args.Add("oncompleteparams", completeArgs);
		}
		switch (type) {
		case RunType.ScaleTo:
			iTween.ScaleTo( target, args );
			break;
		case RunType.ColorTo:
			iTween.ColorTo( target, args );
			break;
		case RunType.MoveTo:
			iTween.MoveTo( target, args );
			break;
		case RunType.MoveBy:
			iTween.MoveBy( target, args );
			break;
		case RunType.RotateTo:
			iTween.RotateTo( target, args );
			break;
		default:
			throw new UnityException (string.Concat ("unknown run type...", type.ToString ()));
		}
	}
	public void FinAnimation() {
		FinAnimationWithCallback (null);
	}
	/// <summary>
	/// Expects the table built in Run, holding an Action&lt;GameObject&gt; under callback and the
	/// animated object under sender. A null table, as FinAnimation passes, does nothing.
	/// </summary>
	public void FinAnimationWithCallback( Hashtable args ) {
		if (args == null) {
			return;
		}
		((Action<GameObject>)args["callback"]) ((GameObject)args["sender"]);
	}


	// below are sequences
	#region sequences
	public void ShowPopup( GameObject target ) {
		ShowPopup(target, null);
	}
	public void ShowPopup( GameObject target, Action<GameObject> callback ) {
		// Scales to 1 on all three axes in 0.2 s; easeOutBack overshoots past 1 before it settles.
		Hashtable args = iTween.Hash("x", 1f, "y", 1f, "z",1f,
			"time", 0.2f,
			"islocal", true, 
			"easetype", iTween.EaseType.easeOutBack);
		Run (RunType.ScaleTo, target, args, callback);
	}
	public void HidePopup( GameObject target ) {
		HidePopup(target, null);
	}
	public void HidePopup( GameObject target, Action<GameObject> callback ) {
		// Only x and y shrink to 0, so the z scale stays as it was.
		Hashtable args = iTween.Hash("x", 0, "y", 0, 
			"time", 0.15f,
			"islocal",true, 
			"easetype", iTween.EaseType.easeInBack);
		Run (RunType.ScaleTo, target, args, callback);
	}
	public void FadeOut( GameObject target ) {
		FadeOut (target, null);
	}
	public void FadeOut( GameObject target, Action<GameObject> callback ) {
		// Tweens alpha linearly to 0 in 0.2 s; FadeOutTime does the same over a duration the
		// caller chooses.
		Hashtable args = iTween.Hash("a", 0f,
			"time", 0.2f,
			"islocal", true, 
			"easetype", iTween.EaseType.linear);
		Run (RunType.ColorTo, target, args, callback);
	}
	public void FadeOutTime( GameObject target, float time ) {
		FadeOutTime (target, time, null);
	}
	public void FadeOutTime( GameObject target, float time, Action<GameObject> callback ) {
		Hashtable args = iTween.Hash("a", 0f,
			"time", time,
			"islocal", true, 
			"easetype", iTween.EaseType.linear);
		Run (RunType.ColorTo, target, args, callback);
	}
	public void FadeIn( GameObject target, float a ) {
		FadeIn (target, a, null);
	}
	/// <summary>
	/// a is the alpha to reach, for example 1 for fully opaque, over a fixed 0.2 s.
	/// </summary>
	public void FadeIn( GameObject target, float a, Action<GameObject> callback ) {
		Hashtable args = iTween.Hash("a", a,
			"time", 0.2f,
			"islocal", true, 
			"easetype", iTween.EaseType.linear);
		Run (RunType.ColorTo, target, args, callback);
	}
	public void FadeInTime( GameObject target, float a, float time ) {
		FadeInTime (target, a, time, null);
	}
	public void FadeInTime( GameObject target, float a, float time, Action<GameObject> callback ) {
		Hashtable args = iTween.Hash("a", a,
			"time", time,
			"islocal", true, 
			"easetype", iTween.EaseType.linear);
		Run (RunType.ColorTo, target, args, callback);
	}

	public void FallPopup( GameObject target ) {
		FallPopup (target, null);
	}
	public void FallPopup( GameObject target, Action<GameObject> callback ) {
		// The move and the rotation start together. The caller's callback is tied to the 0.7 s
		// bouncing move, which, unlike the other position tween here, has no islocal key.
		Hashtable moveArgs = iTween.Hash ("position", new Vector3(0,0,0),
			"time", 0.7f,
			"easetype", iTween.EaseType.easeOutBounce);
		
		Run (RunType.MoveTo, target, moveArgs, callback);

		Hashtable args = iTween.Hash ("z", 3f,
			"time", 0.225f,
			"easetype", iTween.EaseType.easeInQuint);

		// The wobble turns z to 3 in 0.225 s, plays the fall sound, swings to -3 in 0.2 s, then
		// returns to 0 in 0.075 s. That is 0.5 s in all, so it ends before the move's callback
		// fires. Each step builds a fresh table because Run adds keys to the one it receives.
		Run (RunType.RotateTo, target, args, (GameObject sender) => {
			Singleton<AudioManager>.Instance.PlaySE( Const.AudioName.SE_POPUP_FALL, false );
			args = iTween.Hash ("z", -3f,
				"time", 0.2f,
				"easetype", iTween.EaseType.linear);
			Run (RunType.RotateTo, target, args, (GameObject sender2) => {
				args = iTween.Hash ("z", 0f,
					"time", 0.075f,
					"easetype", iTween.EaseType.linear);
				Run (RunType.RotateTo, target, args, (GameObject sender3) => {});
			});
		});
	}
	
	public void RisePopup( GameObject target ) {
		RisePopup (target, null);
	}
	public void RisePopup( GameObject target, Action<GameObject> callback ) {
		Hashtable args = iTween.Hash ("position", new Vector3(0,1500,0), 
			"time", 0.2f,
			"islocal", true,
			"easetype", iTween.EaseType.linear);
		Run (RunType.MoveTo, target, args, callback);
	}

	public void EvolveMedal( GameObject target ) {
		EvolveMedal(target, null);
	}
	public void EvolveMedal( GameObject target, Action<GameObject> callback ) {
		// Activated first so that the tweens below run on an active object.
		target.gameObject.SetActive(true);
		Hashtable args = iTween.Hash ("y", 1440, 
			"time", 0.7f,
			"islocal", true,
			"easetype", iTween.EaseType.linear);
		// 1440 degrees is four full turns in 0.7 s, and the caller's callback follows this
		// rotation.
		Run (RunType.RotateTo, target, args, callback);
			// Starts with the rotation but waits 0.3 s, shrinks to 0.2 by 0.5 s, then grows back
			// to 1 by 0.8 s. The scale therefore settles 0.1 s after the callback has fired.
			Run (RunType.ScaleTo, target, iTween.Hash ("x", 0.2f, "y", 0.2f, 
				"time", 0.2f,
				"delay", 0.3f,
				"easetype", iTween.EaseType.easeOutCirc), (GameObject sender2) => {
				Run (RunType.ScaleTo, target, iTween.Hash ("x", 1f, "y", 1f, 
					"time", 0.3f,
					"easetype", iTween.EaseType.easeInExpo), (GameObject sender3) => {				});
			});
	}

	public void EvolveMedalNoSound( GameObject target ) {
		EvolveMedalNoSound(target, null);
	}
	/// <summary>
	/// Same tweens and timings as EvolveMedal.
	/// </summary>
	public void EvolveMedalNoSound( GameObject target, Action<GameObject> callback ) {
		target.gameObject.SetActive(true);
		Hashtable args = iTween.Hash ("y", 1440, 
			"time", 0.7f,
			"islocal", true,
			"easetype", iTween.EaseType.linear);
		Run (RunType.RotateTo, target, args, callback);
		Run (RunType.ScaleTo, target, iTween.Hash ("x", 0.2f, "y", 0.2f, 
			"time", 0.2f,
			"delay", 0.3f,
			"easetype", iTween.EaseType.easeOutCirc), (GameObject sender2) => {
				Run (RunType.ScaleTo, target, iTween.Hash ("x", 1f, "y", 1f, 
					"time", 0.3f,
					"easetype", iTween.EaseType.easeInExpo), (GameObject sender3) => {				});
			});
	}

	public void PromotedGroup( GameObject target ) {
		PromotedGroup(target, null);
	}
	public void PromotedGroup( GameObject target, Action<GameObject> callback ) {
		target.gameObject.SetActive(true);
		Hashtable args = iTween.Hash ("y", 1440, 
			"time", 0.7f,
			"islocal", true,
			"easetype", iTween.EaseType.linear);
		Run (RunType.RotateTo, target, args, callback);
		Run (RunType.ScaleTo, target, iTween.Hash ("x", 0.2f, "y", 0.2f, 
			"time", 0.2f,
			"delay", 0.3f,
			"easetype", iTween.EaseType.easeOutCirc), (GameObject sender) => {
			Run (RunType.ScaleTo, target, iTween.Hash ("x", 1f, "y", 1f, 
				"time", 0.3f,
				"easetype", iTween.EaseType.easeInExpo), (GameObject sender2) => {				});
		});
	}

	/// <summary>
	/// Each object is activated, set to quarter scale, and pulses to full scale and back without
	/// end. The period is drawn per object from 0.2 to 0.5 s, because Next(2, 6) yields 2 to 5, so
	/// the objects drift out of step.
	/// </summary>
	public void Shining( GameObject[] target ) {
		System.Random random = new System.Random ();
		int count = target.Length;
		for (int i = 0; i < count; i++) {
			target [i].gameObject.SetActive (true);
			target [i].GetComponent<RectTransform> ().localScale = new Vector2(0.25f, 0.25f);
			Hashtable args = iTween.Hash ("x", 1f, "y", 1f, 
				              "time", random.Next (2, 6) / 10f,
				              "islocal", true,
				              "looptype", iTween.LoopType.pingPong,
				              "easetype", iTween.EaseType.linear);
			Run (RunType.ScaleTo, target [i], args, null);
		}
	}

	/// <summary>
	/// Same pattern as Shining, starting from half scale with times of 0.4 to 0.6 s.
	/// </summary>
	public void Questions(GameObject[] target){
		System.Random random = new System.Random ();
		int count = target.Length;
		for (int i = 0; i < count; i++) {
			target [i].gameObject.SetActive (true);
			target [i].GetComponent<RectTransform> ().localScale = new Vector2(0.5f, 0.5f);

			Hashtable args = iTween.Hash ("x", 1f, "y", 1f, 
				              "time", random.Next (4, 7) / 10f,
				              "islocal", true,
				              "looptype", iTween.LoopType.pingPong,
				              "easetype", iTween.EaseType.linear);
			Run (RunType.ScaleTo, target [i], args, null);
		}

	}

    /// <summary>
    /// Three full turns and a grow to 1.5 both take 0.5 s. The shrink back to 1 then waits 0.3 s
    /// and lasts 0.3 s, ending 1.1 s after the call.
    /// </summary>
    public void NewRecord(GameObject target)
    {
        target.gameObject.SetActive(true);
        Hashtable args = iTween.Hash("y", 1080,
            "time", 0.5f,
            "islocal", true,
            "easetype", iTween.EaseType.linear);
        Run(RunType.RotateTo, target, args, null);
        Run(RunType.ScaleTo, target, iTween.Hash("x", 1.5f, "y", 1.5f,
            "time", 0.5f,
            "easetype", iTween.EaseType.easeOutCubic), (GameObject sender) => {
            Run(RunType.ScaleTo, target, iTween.Hash("x", 1f, "y", 1f,
                "time", 0.3f,
                "delay", 0.3f,
                "easetype", iTween.EaseType.linear), (GameObject sender2) => { });
        });
    }

    /// <summary>
    /// Grows to 1.5 in 0.1 s; the completion callback then sets the scale straight back to one
    /// instead of tweening it down.
    /// </summary>
    public void Score(GameObject target)
    {
        Run(RunType.ScaleTo, target, iTween.Hash("x", 1.5f, "y", 1.5f,
                "time", 0.1f,
            "easetype", iTween.EaseType.easeInCubic), (GameObject sender) => {
            target.GetComponent<RectTransform>().localScale = Vector2.one;
            });
    }
    #endregion
}
