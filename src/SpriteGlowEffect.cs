/*
 * Makes sprites pulse by moving their alpha between limit and limit_max at speed units per second
 * on fixed steps, with each step also able to reverse direction at random. Every renderer takes
 * initColor's RGB with the current alpha.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpriteGlowEffect : MonoBehaviour
{
    float progress;
    public float limit = 0.8f;
    public float limit_max = 1f;
    public float speed = 0.3f;
    public Color initColor = Color.white;
    bool direction;
    [Range(0,1)]
    public float chanceToChangeDir;
    public List<SpriteRenderer> myImages;

    private void Start()
    {
        // Falls back to this object's own renderer when none are assigned, then drops null or
        // destroyed entries.
        if (myImages == null || myImages.Count == 0)
            myImages = new List<SpriteRenderer> { GetComponent<SpriteRenderer>() };

        myImages.RemoveAll(im => !im);

        // Starting at the lower limit with direction false means the first phase brightens.
        progress = limit;
    }

    private void FixedUpdate()
    {
        Glow();
    }

    void Glow()
    {
        if (direction)
        {
            progress -= Time.fixedDeltaTime * speed;

            foreach (var image in myImages)
            {
                var init = initColor;
                init.a = progress;
                image.color = init;
            }

            // The bound is checked after the colour is applied, so alpha can pass limit by one
            // step before turning; chanceToChangeDir is rolled on every fixed step, so 0.05
            // reverses on average every 20 steps.
            if (progress <= limit || UnityEngine.Random.value <= chanceToChangeDir)
                direction = false;
        }
        else
        {
            progress += Time.fixedDeltaTime * speed;
            foreach (var image in myImages)
            {
                var init = initColor;
                init.a = progress;
                image.color = init;
            }
            if (progress >= limit_max || UnityEngine.Random.value <= chanceToChangeDir)
                direction = true;
        }
    }
}
