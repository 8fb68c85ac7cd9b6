// Stand-ins for third-party namespaces that the game's scripts name only in `using` lines
// (DOTween, HOTween, MasterAudio, Lean Touch, TextMesh Pro, Facebook, SoundManager, DTUnity, JsonFx):
// empty, since no member of them is called.
namespace DG.Tweening { }
namespace Holoville.HOTween { }
namespace DarkTonic.MasterAudio { }
namespace Lean.Touch { }
namespace TMPro { }
namespace Facebook.Unity { }
namespace DigitalRuby.SoundManagerNamespace { }
namespace DTUnity { }
namespace JsonFx.Json { }
namespace UnityEngine.Networking { }
namespace UnityEngine.EventSystems { }
