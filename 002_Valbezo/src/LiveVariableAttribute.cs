/*
 * Marks fields for Unity's property drawer system; it carries no data.
 */
using UnityEngine;

public class LiveVariableAttribute : PropertyAttribute{

	#region constructor
	/// <summary>
	/// Constructor for LiveVariableAttribute
	/// </summary>
	public LiveVariableAttribute()
	{
		
	}
	#endregion
}
