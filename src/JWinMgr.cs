/*
 * Tracks the screen rectangles of GUI windows so that a mouse press on a window can be told apart
 * from a press on the world behind it. Window draws a window and records its rect, and LateUpdate
 * empties the list, so the next Update tests a press against the rects added during the last
 * OnGUI. Awake must set self before Window or MoveToFront run.
 */
using UnityEngine;
using System.Collections.Generic;

public enum MouseState
{
	Up,
	Down,
	Up_After_Down,
}

public class JWinMgr: MonoBehaviour
{
	public 	GUISkin				skin;
	
	public  static JWinMgr self;
	private int moveToFront = -1;

	private	static List<Rect> uiRects = new List<Rect>();
		
	public static int idGenerator = 1;
	
	static bool		mouseStartedInWindow = false;

	void Awake() 
	{
		self = this;
	}
	
	void Update()
	{
		if (Input.GetMouseButtonUp(0))
		{
			mouseStartedInWindow = false;
		}
		else if (Input.GetMouseButtonDown(0))
		{
			var pos = Input.mousePosition;
			// Input y grows upward while GUI y grows downward, so on a 600-high screen a mouse y
			// of 100 is tested as 500.
			mouseStartedInWindow = InUIRect(pos.x, Screen.height - pos.y);
		}
	}
	
	public static Rect AdjustWindowSize(Rect winPos)
	{
		winPos.width  += 32;
		winPos.height += 48;

		return winPos;
	}
	
	public static Rect Window(int id, Rect rect, GUI.WindowFunction func, string title, GUIStyle style)
	{
		rect = GUI.Window(id, rect, func, title, style);
		// A pending MoveToFront request applies once, on the next draw of this id.
		if (self.moveToFront == id)
		{
			GUI.BringWindowToFront(id);
			self.moveToFront = -1;
		}
		uiRects.Add(rect);
		return rect;
	}

	public static void MoveToFront(int id)
	{
		self.moveToFront = id;
	}
	
	public static bool InUIRect(float x, float y)
	{
		// when mouse down inside ui we assume it ain't a terrain click
		if (mouseStartedInWindow)
			return true;

	
		Vector2 pos = new Vector2(x, y);

		foreach (Rect r in uiRects)
		{
			if ( r.Contains(pos) )
				return true;
		}
		return false;
	}

	public static void AddRect( Rect r ) 
	{
		uiRects.Add(r);
	}	
	
	public static void ForceClearRects()
	{
		if (uiRects.Count > 0)
		{
			Debug.LogWarning("We had to clear!!");
			uiRects.Clear();
		}
	}
	
	void LateUpdate()
	{
		uiRects.Clear();	
	}
	
	void OnDestroy()
	{
		uiRects.Clear();	
	}
}
