/*
 * A Unity component whose Start does nothing; it has no other members.
 */
using UnityEngine;

namespace Garvador
{
	public class SteamScript : MonoBehaviour
	{
		void Start()
		{
		}

	}
}
