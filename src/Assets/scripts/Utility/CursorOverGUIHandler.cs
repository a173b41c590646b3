/*
 * Raises a shared static flag when the mouse is inside the screen rectangle of this object's
 * UISprite. The rectangle is rebuilt every frame from the sprite's world position, pivot and size
 * through UICamera.currentCamera. Several components can report into the same flag, which only
 * ever turns true and stays true until Reset is called.
 */
using UnityEngine;

public class CursorOverGUIHandler : MonoBehaviour {
	private static bool cursorOverGUI = false;
	private UISprite backgroundSprite;
	
	
	private Vector2 bottomLeft;
	private Vector2 topRight;
	
	private bool initialized;
	
	public static bool CursorOverGUI { 
		get { return cursorOverGUI; }
	}
	
	public static void Reset() {
		cursorOverGUI = false;
	}
	
	void Start () {
		
		backgroundSprite = GetComponent<UISprite>();
		// Without a UISprite there is nothing to measure, so the component removes itself.
		if(backgroundSprite == null) {
			Destroy(this);
			return;
		}
		
		CalculateScreenRect();
	}
	
	void Update () {
		CalculateScreenRect();
		if(!initialized) {
			CalculateScreenRect();
			return;
		}
		
		// The OR-assignment means one component cannot clear a flag that another set. The strict
		// comparisons leave the rectangle's edges outside.
		cursorOverGUI |= Input.mousePosition.x > bottomLeft.x && Input.mousePosition.x < topRight.x && Input.mousePosition.y > bottomLeft.y && Input.mousePosition.y < topRight.y;
	}
	
	void CalculateScreenRect() {
		// Until a UI camera exists, the rectangle stays unset and initialized stays false.
		if(UICamera.currentCamera == null) return;
		
		Vector3 vec = UICamera.currentCamera.WorldToScreenPoint(backgroundSprite.transform.position);
		bottomLeft.x = vec.x;
		bottomLeft.y = vec.y;
		// Moves the pivot point to the bottom-left corner; BottomLeft has no case because it needs
		// no shift. Example: a Center pivot at (400, 300) on a 200×100 sprite gives corners (300,
		// 250) and (500, 350).
		switch(backgroundSprite.pivot) {
			case UIWidget.Pivot.Bottom:
				bottomLeft.x -= backgroundSprite.width/2f;
				break;
				
			case UIWidget.Pivot.BottomRight:
				bottomLeft.x -= backgroundSprite.width;
				break;
				
			case UIWidget.Pivot.Center:
				bottomLeft.x -= backgroundSprite.width/2f;
				bottomLeft.y -= backgroundSprite.height/2f;
				break;
				
			case UIWidget.Pivot.Left:
				bottomLeft.y -= backgroundSprite.height/2f;
				break;
				
			case UIWidget.Pivot.Right:
				bottomLeft.x -= backgroundSprite.width;
				bottomLeft.y -= backgroundSprite.height/2f;
				break;
				
			case UIWidget.Pivot.Top:
				bottomLeft.x -= backgroundSprite.width/2f;
				bottomLeft.y -= backgroundSprite.height;
				break;
				
			case UIWidget.Pivot.TopLeft:
				bottomLeft.y -= backgroundSprite.height;
				break;
				
			case UIWidget.Pivot.TopRight:
				bottomLeft.x -= backgroundSprite.width;
				bottomLeft.y -= backgroundSprite.height;
				break;
		}
		
		topRight = bottomLeft;
		topRight.x += backgroundSprite.width;
		topRight.y += backgroundSprite.height;
		
		initialized = true;
	}
}
