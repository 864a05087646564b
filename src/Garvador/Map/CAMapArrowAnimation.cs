/*
 * Bobs the object sideways: its local x follows a sine between 0.13 and 0.47, about every two
 * seconds.
 */
using UnityEngine;

namespace Garvador.Map
{
  public class CAMapArrowAnimation : MonoBehaviour
  {
    private Transform uTransform;

    void Start()
    {
      uTransform = GetComponent<Transform>();
      Update();
    }

    void Update()
    {
      Vector3 p = new Vector3(Mathf.Sin((Time.time+0.4f) * 3.2f) * 0.17f + 0.3f, 0.0f);
      uTransform.localPosition = p;
    }
  }
}
