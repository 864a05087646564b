// Stand-in for the Unity engine's networking module (UnityEngine.Networking). The game's scripts
// import the namespace but call nothing in it, so it holds only the request type, with no members.
namespace UnityEngine.Networking
{
	public class UnityWebRequest
	{
	}
}
