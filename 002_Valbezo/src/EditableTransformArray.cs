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

// Class storing transform in a Array
public class EditableTransformArray : MonoBehaviour, IEnumerable
{
	#region Inner Classes
	
	// Inner Classes -- Editor Helper to visualize transform in Unity Editor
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

	[System.Serializable]
	public class CustomTransform
	{
		public Vector3	position	= Vector3.zero;
		public Vector3	scale		= Vector3.one;
		public Vector3	rotation	= Vector3.zero;
	}

	#endregion
	
	#region PublicsAttributes
	
	// Editor Helper to visualize waypoints in Unity Editor
	public EditorHelper				editorHelper	= new EditorHelper();
	/// <summary>
	/// Positions and Euler rotations are local to this object while GameObjectChildren is true,
	/// otherwise in world space.
	/// </summary>
	public CustomTransform[]		transforms		= new CustomTransform[0];

	#endregion
	
	#region PrivatesAttributes
	
	// Flag to check points are relative to the Game Object
	[SerializeField]
	private bool m_bGameObjectChildren = true;
	
	#endregion
	
	#region Accessors
	
	public int Count
	{
		get { return transforms.Length; }
	}
	
	public CustomTransform this[int i]
	{
		get { return transforms[i]; }
		set
		{
			// Writes outside the range are silently ignored, while reads outside it throw.
			if( i >= 0 && i < transforms.Length )
			{
				transforms[i] = value;
			}
		}
	}
	
	public bool GameObjectChildren
	{
		get{ return m_bGameObjectChildren; }
		set
		{
			// Converting on a change keeps world placement fixed; setting the same value does
			// nothing.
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
	
	// Transform points from a world coordinate to a GameObject coordinate
	private void TransformPointsToGameObjectCoordinate()
	{
		Matrix4x4 worldToLocalMatrix	= transform.worldToLocalMatrix;
		// Only rotation is undone for orientation; scale is applied to the position alone and the
		// stored scale is never changed.
		Quaternion	invRotation			= Quaternion.Inverse(transform.rotation);
		for( int i = 0; i < transforms.Length; ++i )
		{
			transforms[ i ].position = worldToLocalMatrix.MultiplyPoint3x4( transforms[ i ].position );
			// Rotations go through quaternions and back to Euler angles, so the stored angles may
			// differ from those entered while giving the same orientation.
			transforms[ i ].rotation = (invRotation * Quaternion.Euler(transforms[ i ].rotation)).eulerAngles;
		}
	}
	
	// Transform points from a GameObject coordinate to a world coordinate
	private void TransformPointsToAbsoluteCoordinate()
	{
		Matrix4x4 localToWorldMatrix	= transform.localToWorldMatrix;
		Quaternion	rotation			= transform.rotation;
		for( int i = 0; i < transforms.Length; ++i )
		{
			transforms[ i ].position = localToWorldMatrix.MultiplyPoint3x4( transforms[ i ].position );
			// The object's rotation is applied before the stored one, which puts the stored
			// rotation into world space.
			transforms[ i ].rotation = (rotation * Quaternion.Euler(transforms[ i ].rotation)).eulerAngles;
		}
	}
	
	// Gizmos debugging in Unity Editor
	void OnDrawGizmos()
	{
		if( transforms.Length <= 0 )
		{
			return;
		}
		
		Vector3 fatherPosition = transform.position;
		if( m_bGameObjectChildren )
		{
			// Local transforms are drawn through this object's matrix, so the link target becomes
			// the local origin.
			Gizmos.matrix = transform.localToWorldMatrix;
			fatherPosition = Vector3.zero;
		}
		
		// Display Links to Father
		if( editorHelper.DisplayLinkToFather && !editorHelper.DisplayOnlyWhenSelectedLinkToFather )
		{
			Gizmos.color = editorHelper.LinkToFatherColor;
			foreach( CustomTransform t in transforms )
			{
				Gizmos.DrawLine( t.position, fatherPosition );
			}
		}
		
		// Display lines between waypoints
		if( editorHelper.DisplayLinks && !editorHelper.DisplayOnlyWhenSelectedLinks && transforms.Length > 1)
		{
			Gizmos.color = editorHelper.LinkColor;
			CustomTransform	lastTransform = transforms[ 0 ];
			for( int i = 1; i < transforms.Length; ++i )
			{
				Gizmos.DrawLine( lastTransform.position, transforms[ i ].position );
				lastTransform = transforms[ i ];
			}
		}
		
		// View points as a Wired sphere
		if( editorHelper.DisplayPointsAsSphere && !editorHelper.DisplayOnlyWhenSelectedPointsAsSphere )
		{
			Gizmos.color = editorHelper.SphereColor;
			foreach( CustomTransform t in transforms )
			{
				Gizmos.DrawWireSphere( t.position, editorHelper.SphereSize );
			}
		}
	}
	
	// Gizmos debugging in Unity Editor -- When selected
	void OnDrawGizmosSelected()
	{
		if( transforms.Length <= 0 )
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
			foreach( CustomTransform t in transforms )
			{
				Gizmos.color = editorHelper.LinkToFatherColor;
				Gizmos.DrawLine( t.position, fatherPosition );
			}
		}
		
		// Display lines between waypoints
		if( editorHelper.DisplayLinks && editorHelper.DisplayOnlyWhenSelectedLinks && transforms.Length > 1)
		{
			Gizmos.color = editorHelper.LinkColor;
			CustomTransform	lastTransform = transforms[ 0 ];
			for( int i = 1; i < transforms.Length; ++i )
			{
				Gizmos.DrawLine( lastTransform.position, transforms[ i ].position );
				lastTransform = transforms[ i ];
			}
		}
		
		// View transforms as cubes
		if( editorHelper.DisplayPointsAsSphere && editorHelper.DisplayOnlyWhenSelectedPointsAsSphere )
		{
			Gizmos.color = editorHelper.SphereColor;
			foreach( CustomTransform t in transforms )
			{
				// The matrix is saved and restored on each pass so one cube's transform does not
				// add to the next.
				Matrix4x4	mat	= Gizmos.matrix;
				Gizmos.matrix	*= Matrix4x4.TRS(t.position, Quaternion.Euler(t.rotation), t.scale);
				// A unit cube at the origin, so the TRS matrix alone sets its position,
				// orientation and size.
				Gizmos.DrawCube(Vector3.zero, Vector3.one);
				Gizmos.matrix	= mat;
			}
		}
	}
	
	// Get EmuNumerator
	public IEnumerator GetEnumerator()
	{
		return transforms.GetEnumerator();
	}
	
	#endregion
}
