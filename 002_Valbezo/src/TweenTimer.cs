using UnityEngine;

/// <summary>
/// Tween that only runs for its duration without changing anything.
/// </summary>

[AddComponentMenu("NGUI/Tween/Color")]
public class TweenTimer : UITweener
{
	
	
	void Awake(){
		
	}
	
	protected override void OnUpdate (float factor, bool isFinished) 
	{
	
	}
	
	/// <summary>
	/// color is ignored; the tween only runs for its duration.
	/// </summary>
	static public TweenTimer Begin(GameObject go, float duration, Color color)
	{
		TweenTimer comp = UITweener.Begin<TweenTimer>(go, duration);
	
		return comp;
	}
}
