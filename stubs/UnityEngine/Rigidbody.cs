/*
 * Stand-in for the Unity 4 engine's Rigidbody (UnityEngine): a holder with no simulation. Its
 * presence on a collider's object or an ancestor lets the trigger pass (Physics.cs) send that
 * collider's trigger messages.
 */
namespace UnityEngine
{
	public sealed class Rigidbody : Component
	{
		bool _isKinematic;

		public bool isKinematic
		{
			get { return _isKinematic; }
			set { _isKinematic = value; }
		}
	}
}
