/*
 * An empty component marked to run in edit mode; it has no members.
 */
using UnityEngine;
namespace Garvador.Battle
{
	[ExecuteInEditMode]
	public class CAEditorSceneTeture : MonoBehaviour
	{

	}

}
