using UnityEngine;

/// <summary>
/// The chat window itself: drawn while showChat is set, dragged by its body and resized from its
/// lower right corner.
/// </summary>
public partial class SimpleChat
{
	/// <summary>
	/// Called by MainConfig every frame while networked. The window starts at the bottom left of
	/// the screen, 400 by 250 pixels.
	/// </summary>
	public void OnGUICustom()
	{
		if (!showChat)
			return;
		
		if (skin != null)
			GUI.skin = skin;
		
		if (window.width == 0)
		{
			window = new Rect(10, Screen.height - 260, 400, 250);
		}
		
		// While resizing, the size set in HandleDragOrResize is kept rather than the rect returned
		// here, whether the engine calls the window function now or later in the frame.
		Rect windowReturned = GUI.Window(5, window, GlobalChatWindow, "Chat");
		if (!isResizing)
		{
			window = windowReturned;
		}
	}
	
	/// <summary>
	/// A mouse down in the 16 pixel square at the lower right corner starts resizing, and the
	/// window follows the mouse until it is released, never smaller than 200 by 100 pixels.
	/// Otherwise the whole window can be dragged. Mouse positions are in window coordinates.
	/// </summary>
	private void HandleDragOrResize()
	{
		Event e = Event.current;
		
		if (e.type == EventType.MouseDown
		    && e.mousePosition.x >= window.width - 16
		    && e.mousePosition.y >= window.height - 16)
		{
			isResizing = true;
		}
		else if (e.type == EventType.MouseDrag && isResizing)
		{
			window.width = Mathf.Max(200, e.mousePosition.x);
			window.height = Mathf.Max(100, e.mousePosition.y);
		}
		else if (e.type == EventType.MouseUp)
		{
			isResizing = false;
		}
		
		if (!isResizing)
		{
			GUI.DragWindow(new Rect(0, 0, window.width, window.height));
		}
	}
}
