/*
 * A subclass of UIButtonMessage that adds no members of its own.
 */
using UnityEngine;

public class UIButtonMessageValbezo : UIButtonMessage {

}
