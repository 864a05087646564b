/*
 * Component whose Start method is empty, so it adds no behaviour.
 */
using UnityEngine;

namespace Iratus
{
    public class CAOffIfNotRelease : MonoBehaviour
    {
        void Start()
        {
        }
    }
}
