/*
 * Data holder whose fields are set in the inspector; it has no behaviour of its own.
 */
using UnityEngine;

public class CreateSpriteFactory : MonoBehaviour
{
	public TextAsset _spriteCoords = null;
	public UIAtlas _atlasToUse = null;
	public bool	_createSpriteAuto = false;
	public Transform _parent = null;
}
