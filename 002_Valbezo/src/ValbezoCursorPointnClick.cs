/*
 * On desktop, hides the system cursor and draws a texture at the mouse on every GUI pass. The
 * image depends on the NGUI object under the pointer: a hot spot's own cursor type, the move image
 * for menu transition buttons, or the pointer image otherwise. On iPhone and Android it does
 * nothing.
 */
using UnityEngine;

public class ValbezoCursorPointnClick : MonoBehaviour
{
	Texture2D cursorImage;
	public Texture2D PointerCursor;
	public Texture2D ActionCursor;
	public Texture2D MoveCursor;

	private bool Dragging = false;
	
	// Use this for initialization
	void Start()
	{
		if(Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android)
		{
			Screen.showCursor = false;
			cursorImage = PointerCursor;
		}
	}
	
	void OnGUI()
	{
		if(Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android)
		{
			Vector3 mp = Input.mousePosition; 
			// Centres the image on the mouse and flips y, because GUI coordinates start at the
			// top-left while mouse coordinates start at the bottom-left. For example, a 32x32
			// image with the mouse at (100,50) on a 600-high screen gives x 84 and y 534.
			Rect pos = new Rect(mp.x - cursorImage.width/2, Screen.height - mp.y - cursorImage.height/2, cursorImage.width, cursorImage.height);
			if(UICamera.hoveredObject)
			{
                HotSpot hs = UICamera.hoveredObject.GetComponent<HotSpot>() ;
                if (hs != null)
                {
                    // Any other cursor type leaves the current image unchanged.
                    switch (hs.cursor)
                    {
                        case ECursorType.CursorAction :
                            cursorImage = ActionCursor;
                            break;
                        case ECursorType.CursorMove :
                            cursorImage = MoveCursor;
                            break;
                    }
                }
				else //only say move cursor when it's a MENU transition button
					if(UICamera.hoveredObject.GetComponent<ButtonMenuTransition>() != null)
					{
						cursorImage = MoveCursor;
					}
			}
			else
			{
				cursorImage = PointerCursor;
			}
			
			GUI.Label(pos, cursorImage);
		}
	}
	
	void Update()
	{
		if(Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android)
		{
			Vector2 npos = new Vector2(Input.mousePosition.x, Input.mousePosition.y); // in case weird cursor stuck happens as seen in Samsung tablet
			if(npos != UICamera.lastTouchPosition && cursorImage != PointerCursor)
			{
				cursorImage = PointerCursor;
			}
			
			if(!Dragging && Input.GetMouseButtonDown(0)) Dragging = true;
			if(Dragging && Input.GetMouseButtonUp(0)) Dragging = false;
		}
	}
}
