/*
 * Shows a fill level by sliding the horizontal offset of the _MaskTex texture on this object's
 * material. It writes to the material only when the value changes.
 */
using UnityEngine;

namespace Garvador.Battle
{
public class CAHealthBar : MonoBehaviour
{
    /// <summary>
    /// This starts at -1, so the first SetValue call with any value from 0 to 1 always applies an
    /// offset.
    /// </summary>
    float oldPercent = -1.0f;

    float fSizeInTexture = 63.0f / 80.0f;
	// Use this for initialization
	void Start () 
    {
	
	}
	
    public void SetValue(float _value)
    {
        if(oldPercent != _value)
        {
            oldPercent = _value;
            // For example, a value of 0.25 gives an x offset of (63/80) * 0.75, which is about
            // 0.59, and a value of 1 gives an offset of 0.
            Vector2 v = new Vector2(fSizeInTexture * (1.0f - oldPercent), 0.0f);
            GetComponent<Renderer>().material.SetTextureOffset("_MaskTex", v);
        }
    }

}
}
