/*
 * Static helpers for UI pointer hit tests, color distance and rotating a point about a pivot.
 */
using UnityEngine;
public class XUtils : MonoBehaviour
{
	public static bool IsUISelected(){
		return IsPointerOverUIObject() != null;
	}

	/// <summary>
	/// Returns the first UI raycast hit under the mouse whose object is active in the hierarchy, or
	/// null when nothing is hit or no EventSystem exists.
	/// </summary>
	public static GameObject IsPointerOverUIObject() {
		UnityEngine.EventSystems.PointerEventData eventData = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
		eventData.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		
		System.Collections.Generic.List<UnityEngine.EventSystems.RaycastResult> results = new System.Collections.Generic.List<UnityEngine.EventSystems.RaycastResult>();
		
		if (UnityEngine.EventSystems.EventSystem.current)
		{
			UnityEngine.EventSystems.EventSystem.current.RaycastAll(eventData, results);
			
			for (int i = 0; i < results.Count; i++)
			{
				if (results[i].gameObject.activeInHierarchy) return results[i].gameObject;
			}
		}
		return null;
	}

	public static float ColorDiff(Color c1, Color c2){

		// Sum of channel differences: opaque black versus opaque white gives 3.
		return Mathf.Abs(c1.r-c2.r) + Mathf.Abs(c1.g-c2.g) + Mathf.Abs(c1.b - c2.b) + Mathf.Abs(c1.a - c2.a);

	}

	/// <summary>
	/// Example: point (1,0,0), pivot zero and angles (0,90,0) give (0,0,-1).
	/// </summary>
	public static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles) {
		var dir = point - pivot; // get point direction relative to pivot
		dir = Quaternion.Euler(angles) * dir; // rotate it
		point = dir + pivot; // calculate rotated point
		return point; // return it
	}
}
