using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host {
	/// <summary>
	/// The scenes by build index, as blank placeholders holding the objects and components the scripts
	/// look up, wired as the editor would wire them.
	/// </summary>
	public static class Scenes {
		public const int Loader = 0, Menu = 1, Fight = 2;

		public static void Register() {
			SceneManager.RegisterScene(Loader, BuildLoader);
			SceneManager.RegisterScene(Menu, MenuScene.Build);
			SceneManager.RegisterScene(Fight, FightScene.Build);
			CharacterPrefabs.Register();
			EffectPrefabs.Register();
			MenuScene.RegisterPrefabs();
		}

		static void BuildLoader() {
			new GameObject("BufferManager").AddComponent<BufferManager>();
			new GameObject("ConfigManager").AddComponent<ConfigManager>();
			new GameObject("InputManager").AddComponent<InputManager>();
		}
	}
}
