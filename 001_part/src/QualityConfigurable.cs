/*
 * Switches level-of-detail objects whenever the quality configuration changes. The current config,
 * as an integer N, activates the first N listed objects and deactivates the rest.
 */
using UnityEngine;
using System.Collections.Generic;
using Valbezo;

public class QualityConfigurable : MonoBehaviour
{
	[SerializeField]
	private List< GameObject > _levelQualities = new List<GameObject>();
	private void Awake()
	{
		Valbezo.QualityConfigSystem.OnQualityConfigUpdated += HideHighLevelOfDetail;
	}
	
	private void OnDestroy()
	{
		Valbezo.QualityConfigSystem.OnQualityConfigUpdated -= HideHighLevelOfDetail;
	}
	
	public void HideHighLevelOfDetail()
	{
		ValbezoDebug.Log("[QualityConfigurable] Changing quality level setting.");
		int currentSetting = (int)Valbezo.QualityConfigSystem.Instance.CurrentConfig;
		// With N = 2 and four objects, 0 and 1 turn on and 2 and 3 turn off. A negative N leaves
		// the first loop empty and turns all of them off.
		for(int i = 0; i < Mathf.Min(currentSetting, _levelQualities.Count); ++i)
		{
			if(_levelQualities[i] != null)
				_levelQualities[i].SetActive(true);
		}
		for(int i = Mathf.Max(0, currentSetting); i < _levelQualities.Count; ++i)
		{
			if (_levelQualities[i] != null)
				_levelQualities[i].SetActive(false);
		}
	}
}
