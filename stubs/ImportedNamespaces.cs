// Stand-in: namespaces that the scripts import but take nothing from (BepInEx, FinalIK, SteamVR's
// interaction system, Unity's events and scene management). An empty namespace only resolves a
// using within one compilation, so src/Scripts.csproj compiles this file into the scripts' assembly.
namespace BepInEx { }
namespace RootMotion.FinalIK { }
namespace Valve.VR.InteractionSystem { }
namespace UnityEngine.Events { }
namespace UnityEngine.SceneManagement { }
