using System;
using System.Collections;
using UnityEngine;

//------------------------------------------------------------------------------------------
// DESCRIPTION "EditablePointArray" is used to store points or transform in a Vector3 array. Points are Vector3 values that can be read and can be exploited 
// in other parts of your code. Because they are stored in an array, you can store any number of points. Even if they are stored in an array, a special editor interface enables 
// to easily visualize, add and remove points.
//
// USAGE Add "EditablePointArray" to any GameObjet you want to store points in. Once its added, use the editor and click on the "EditablePointManagement" button. 
// You are now able to visualize the points and to add or remove points dynamically in your scene.
//------------------------------------------------------------------------------------------

// Class storing points in a Array
public class EditablePointArray : MonoBehaviour, IEnumerable
{
	#region Inner Classes

	// Inner Classes -- Editor Helper to visualize points in Unity Editor
	[System.Serializable]
	public class EditorHelper
	{
		public bool DisplayLinkToFather                 = true;
		public bool DisplayOnlyWhenSelectedLinkToFather = true;
		public Color LinkToFatherColor                  = new Color(0, 1, 0, 1);

		// Gizmos debug -- Display Lines between two succesive waypoints
		public bool DisplayLinks                        = true;
		public bool DisplayOnlyWhenSelectedLinks        = true;
		public Color LinkColor                          = new Color(0, 0, 1, 1);

		// Gizmos debug -- Display Index of waypoints
		public bool DisplayPointIndexes                 = true;
		public bool DisplayOnlyWhenSelectedPointIndexes = true;

		// Gizmos debug -- Display waypoints as a Wired sphere
		public bool DisplayPointsAsSphere               = true;
		public bool DisplayOnlyWhenSelectedPointsAsSphere = true;
		public float SphereSize                         = 2.0f;
		public Color SphereColor                        = new Color(1, 0, 0, 1);

		// Selected point
		public int selectedIndex                        = -1;
	}

	#endregion

	#region PublicsAttributes

	// Editor Helper to visualize points in Unity Editor
	public EditorHelper editorHelper                    = new EditorHelper();

	/// <summary>
	/// Stored in the local space of this object while GameObjectChildren is true, otherwise in
	/// world space.
	/// </summary>
	public Vector3[]    points                          = new Vector3[0];

	#endregion

	#region PrivatesAttributes

	// Flag to check points are relative to the Game Object
	[SerializeField, HideInInspector] private bool      m_bGameObjectChildren = true;

	#endregion

	#region Accessors

	public int Count
	{
		get { return points.Length; }
	}

	public Vector3 this[int i]
	{
		get { return points[i]; }
		set
		{
			// Writes outside the range are silently ignored, while reads outside it throw.
			if( i >= 0 && i < points.Length )
			{
				points[i] = value;
			}
		}
	}

	public bool GameObjectChildren
	{
		get{ return m_bGameObjectChildren; }
		set
		{
			// Points are converted when the flag changes so they stay at the same world position;
			// setting the same value does nothing.
			if( m_bGameObjectChildren && !value )
			{
				TransformPointsToAbsoluteCoordinate();
			}
			if( !m_bGameObjectChildren && value )
			{
				TransformPointsToGameObjectCoordinate();
			}
			m_bGameObjectChildren = value;
		}
	}

	#endregion

	#region Methods

	// Gizmos debugging in Unity Editor
	void OnDrawGizmos()
	{
		// Nothing is drawn for an empty array, and the Gizmos matrix is left as it was.
		if( points.Length <= 0 )
		{
			return;
		}

		Vector3 fatherPosition = transform.position;
		if( m_bGameObjectChildren )
		{
			// Local points are drawn through this object's matrix, so the link target becomes the
			// local origin.
			Gizmos.matrix = transform.localToWorldMatrix;
			fatherPosition = Vector3.zero;
		}

		// Display Links to Father
		if( editorHelper.DisplayLinkToFather && !editorHelper.DisplayOnlyWhenSelectedLinkToFather )
		{
			Gizmos.color = editorHelper.LinkToFatherColor;
			foreach( Vector3 p in points )
			{
				Gizmos.DrawLine( p, fatherPosition );
			}
		}

		// Display lines between waypoints
		if( editorHelper.DisplayLinks && !editorHelper.DisplayOnlyWhenSelectedLinks && points.Length > 1)
		{
			Gizmos.color = editorHelper.LinkColor;
			Vector3 lastPoint = points[ 0 ];
			for( int i = 1; i < points.Length; ++i )
			{
				Gizmos.DrawLine( lastPoint, points[ i ] );
				lastPoint = points[ i ];
			}
		}

		// View points as a Wired sphere
		if( editorHelper.DisplayPointsAsSphere && !editorHelper.DisplayOnlyWhenSelectedPointsAsSphere )
		{
			Gizmos.color = editorHelper.SphereColor;
			foreach( Vector3 p in points )
			{
				Gizmos.DrawWireSphere( p, editorHelper.SphereSize );
			}
		}
	}

	// Gizmos debugging in Unity Editor -- When selected
	void OnDrawGizmosSelected()
	{
		if( points.Length <= 0 )
		{
			return;
		}
		
		Vector3 fatherPosition = transform.position;
		if( m_bGameObjectChildren )
		{
			Gizmos.matrix = transform.localToWorldMatrix;
			fatherPosition = Vector3.zero;
		}
		
		// Display Links to Father
		if( editorHelper.DisplayLinkToFather && editorHelper.DisplayOnlyWhenSelectedLinkToFather )
		{
			foreach( Vector3 p in points )
			{
				Gizmos.color = editorHelper.LinkToFatherColor;
				Gizmos.DrawLine( p, fatherPosition );
			}
		}
		
		// Display lines between waypoints
		if( editorHelper.DisplayLinks && editorHelper.DisplayOnlyWhenSelectedLinks && points.Length > 1)
		{
			Gizmos.color = editorHelper.LinkColor;
			Vector3 lastPoint = points[ 0 ];
			for( int i = 1; i < points.Length; ++i )
			{
				Gizmos.DrawLine( lastPoint, points[ i ] );
				lastPoint = points[ i ];
			}
		}
		
		// View points as a Wired sphere
		if( editorHelper.DisplayPointsAsSphere && editorHelper.DisplayOnlyWhenSelectedPointsAsSphere )
		{
			Gizmos.color = editorHelper.SphereColor;
			foreach( Vector3 p in points )
			{
				Gizmos.DrawWireSphere( p, editorHelper.SphereSize );
			}
		}
	}

	// Get EmuNumerator
	public IEnumerator GetEnumerator()
	{
		return points.GetEnumerator();
	}

	// Transform points from a world coordinate to a GameObject coordinate
	private void TransformPointsToGameObjectCoordinate()
	{
		// Uses the current matrix, so moving the object before this call changes where the points
		// land.
		Matrix4x4 worldToLocalMatrix = transform.worldToLocalMatrix;
		for( int i = 0; i < points.Length; ++i )
		{
			points[ i ] = worldToLocalMatrix.MultiplyPoint3x4( points[ i ] );
		}
	}

	// Transform points from a GameObject coordinate to a world coordinate
	private void TransformPointsToAbsoluteCoordinate()
	{
		Matrix4x4 localToWorldMatrix = transform.localToWorldMatrix;
		for( int i = 0; i < points.Length; ++i )
		{
			points[ i ] = localToWorldMatrix.MultiplyPoint3x4( points[ i ] );
		}
	}

	#endregion
}
