using UnityEngine;

/// <summary>
/// The services' singleton: the same lazy, scene-surviving instance as SingletonGame.
/// </summary>
public class Singleton<T> : SingletonGame<T> where T : MonoBehaviour {
}
