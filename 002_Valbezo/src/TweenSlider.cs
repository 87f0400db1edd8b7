using UnityEngine;

/// <summary>
/// Tween the value of a slider or the fill amount of a sprite.
/// </summary>

[AddComponentMenu("NGUI/Tween/Slider")]
public class TweenSlider : UITweener
{
	
	public float from;
	public float to;
	

	
	protected override void OnUpdate (float factor, bool isFinished) 
	{
		if (gameObject.GetComponent<UISlider>() != null)
		{
			// Lerps from "from" to "to"; e.g. from 0, to 1, factor 0.25 gives 0.25.
			gameObject.GetComponent<UISlider>().sliderValue = from * (1f - factor) + to * factor;
		}
		if (gameObject.GetComponent<UISprite>() != null)
		{
			gameObject.GetComponent<UISprite>().fillAmount = from * (1f - factor) + to * factor;
		}
	}
	
    static public TweenSlider Begin(GameObject go, float duration, float sliderVal)
	{
		// sliderVal is stored in to; from keeps whatever value it had.
		TweenSlider comp = UITweener.Begin<TweenSlider>(go, duration);		
		comp.to = sliderVal;
		
		
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
