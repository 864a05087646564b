/*
 * Shifts background layers sideways with the mouse: the cursor's horizontal position is mapped to
 * a target offset between -maxOffset and maxOffset, and each layer moves by its own speed while
 * the camera is still inside that range. GameMenuUIController turns it off through canCheck
 * whenever a window is open.
 */
using UnityEngine;

public class ParallaxController : MonoBehaviour
{
    public bool canCheck;

    public Transform camera_T;
    public float maxOffset = 0.1f;
    /// <summary>
    /// paralaxSpeed is indexed in step with this array and needs at least as many entries.
    /// </summary>
    public Transform[] paralaxObjects;
    public float[] paralaxSpeed;

    private float offset;

    // Update is called once per frame
    void Update()
    {
        if (canCheck)
            CheckParallax(Input.mousePosition);
    }

    void CheckParallax(Vector2 position)
    {
        float r = 0;

        if (position.x != 0)
        {
            r = position.x / Screen.width;
        }

        // r runs from 0 to 1 across the screen, so with maxOffset 0.1 a cursor at a quarter of the
        // width gives 0.05 - 0.1 = -0.05, and the exact centre gives 0, which moves nothing.
        offset = maxOffset * 2 * r - maxOffset;

        if (offset < 0)
        {
            if (camera_T.position.x > -maxOffset)
            {
                for (int i = 0; i < paralaxObjects.Length; i++)
                {
                    // Each step is the gap between the target offset and the camera's x, times
                    // frame time and the layer's speed.
                    paralaxObjects[i].Translate(new Vector3((offset - camera_T.position.x) * Time.deltaTime * paralaxSpeed[i], 0, 0));
                }
            }
        }
        else
        {
            if (offset > 0)
            {
                if (camera_T.position.x < maxOffset)
                {
                    for (int i = 0; i < paralaxObjects.Length; i++)
                    {
                        paralaxObjects[i].Translate(new Vector3((offset - camera_T.position.x) * Time.deltaTime * paralaxSpeed[i], 0, 0));
                    }
                }
            }
        }
    }
}
