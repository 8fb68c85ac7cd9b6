using System;
using System.Collections.Generic;
using HedgehogTeam.EasyTouch;
using UnityEngine;

namespace Host {
	/// <summary>
	/// The player's finger in the fight, as EasyTouch and the analog pads would report it: taps, holds,
	/// double taps and swipes on a fighter or on a world point; presses on the pads' buttons.
	/// </summary>
	static class Touches {
		/// <summary>"enemy", "self", or a world point "x y": the object EasyTouch picks there and the point.</summary>
		static GameObject Pick(string target, out Vector3 world) {
			CharController ctrl = GameManager.instance.charCtrl;
			BaseCharacter me = ctrl.targetBC;
			if (target == "enemy" || target == "self") {
				BaseCharacter bc = target == "self" ? me : me.bcEnemy;
				world = bc.clickBox.bounds.center;
				return bc.clickBox.gameObject;
			}
			string[] xy = target.Split(' ');
			world = new Vector3(float.Parse(xy[0], System.Globalization.CultureInfo.InvariantCulture),
				float.Parse(xy[1], System.Globalization.CultureInfo.InvariantCulture), 0);
			return EasyTouch.PickObject(world, 1 << LayerMask.NameToLayer("Clickable"));
		}

		static Gesture At(string target, float actionTime = 0) {
			Vector3 world;
			GameObject picked = Pick(target, out world);
			Input.mousePosition = Camera.main.WorldToScreenPoint(world);
			return new Gesture { pickedObject = picked, position = Input.mousePosition, actionTime = actionTime };
		}

		/// <summary>A quick tap: the finger down and up again the next frame.</summary>
		public static void Tap(GameHost host, string target) {
			Gesture g = At(target);
			Input.Press(KeyCode.Mouse0);
			EasyTouch.RaiseTouchStart(g);
			host.Frames(1);
			Input.Release(KeyCode.Mouse0);
			EasyTouch.RaiseTouchUp(g);
			host.Frames(1);
		}

		/// <summary>Touches down, keeps the finger there for the seconds given (the touch reported each frame), then lifts it.</summary>
		public static void Hold(GameHost host, string target, float seconds) {
			Gesture g = At(target);
			Input.Press(KeyCode.Mouse0);
			EasyTouch.RaiseTouchStart(g);
			for (float t = 0; t < seconds; t += GameHost.FrameTime) {
				g.actionTime = t;
				EasyTouch.RaiseTouchDown(g);
				host.Frames(1);
			}
			Input.Release(KeyCode.Mouse0);
			EasyTouch.RaiseTouchUp(g);
			host.Frames(1);
		}

		public static void DoubleTap(GameHost host, string target) {
			Tap(host, target);
			EasyTouch.RaiseDoubleTap(At(target));
			host.Frames(1);
		}

		/// <summary>A swipe of a third of the screen's width, "right" or "left".</summary>
		public static void Swipe(GameHost host, string dir) {
			float dx = Screen.width / 3f * (dir == "left" ? -1 : 1);
			EasyTouch.RaiseSwipeEnd(new Gesture { swipeVector = new Vector2(dx, 0), position = Input.mousePosition });
			host.Frames(1);
		}

		/// <summary>Presses a pad's button ("left"/"right", its index) for the seconds given.</summary>
		public static void Pad(GameHost host, string pad, int button, float seconds) {
			CharController ctrl = GameManager.instance.charCtrl;
			AnalogControl ac = pad == "left" ? ctrl.actrlLeft : ctrl.actrlRight;
			Vector2 pos = ac.imgHighlights[button].transform.position;
			int finger = pad == "left" ? 1 : 2;
			Input.touches.Add(new Touch { fingerId = finger, position = pos, phase = TouchPhase.Began });
			host.Frames(1);
			Input.touches.RemoveAll(t => t.fingerId == finger);
			Input.touches.Add(new Touch { fingerId = finger, position = pos, phase = TouchPhase.Stationary });
			host.Seconds(seconds);
			Input.touches.RemoveAll(t => t.fingerId == finger);
			Input.touches.Add(new Touch { fingerId = finger, position = pos, phase = TouchPhase.Ended });
			host.Frames(1);
			Input.touches.RemoveAll(t => t.fingerId == finger);
		}
	}
}
