// Stand-in for the EasyTouch asset (namespace HedgehogTeam.EasyTouch): the static gesture events the game
// subscribes to and the Gesture they carry. No touch input here: the host (or a test) raises the events,
// picking the touched object through the 2D colliders as EasyTouch's 2D picking does.
using System;
using System.Linq;
using UnityEngine;

namespace HedgehogTeam.EasyTouch {

	public class Gesture {
		/// <summary>The object under the touch (the GameObject of the 2D collider picked), or null.</summary>
		public GameObject pickedObject;
		/// <summary>Screen position of the touch.</summary>
		public Vector2 position;
		/// <summary>A swipe's movement in screen pixels, from start to end.</summary>
		public Vector2 swipeVector;
		/// <summary>Seconds since the touch began.</summary>
		public float actionTime;
	}

	public class EasyTouch : MonoBehaviour {
		public static event Action<Gesture> On_TouchStart;
		public static event Action<Gesture> On_TouchDown;
		public static event Action<Gesture> On_TouchUp;
		public static event Action<Gesture> On_DoubleTap;
		public static event Action<Gesture> On_SwipeEnd;

		public static void RaiseTouchStart(Gesture g) { On_TouchStart?.Invoke(g); }
		/// <summary>Sent every frame while the finger stays down.</summary>
		public static void RaiseTouchDown(Gesture g) { On_TouchDown?.Invoke(g); }
		public static void RaiseTouchUp(Gesture g) { On_TouchUp?.Invoke(g); }
		public static void RaiseDoubleTap(Gesture g) { On_DoubleTap?.Invoke(g); }
		public static void RaiseSwipeEnd(Gesture g) { On_SwipeEnd?.Invoke(g); }

		/// <summary>
		/// The object whose enabled 2D collider (on the layer mask) holds the world point: the topmost one,
		/// i.e. the nearest to the camera (lowest z), the first found when level; null when there is none.
		/// </summary>
		public static GameObject PickObject(Vector2 worldPoint, int layerMask = Physics2D.AllLayers) {
			Collider2D c = Physics2D.OverlapPointAll(worldPoint, layerMask).OrderBy(x => x.transform.position.z).FirstOrDefault();
			return c != null ? c.gameObject : null;
		}
	}
}
