/*
 * Pulses the alpha of a set of UI images, drawn in initColor, between limit and limit_max.
 * Direction reverses at either bound, or at random with chanceToChangeDir each frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GlowEffect : MonoBehaviour
{
	private float progress;
	private bool direction;

	[Range(0, 1)] public float chanceToChangeDir;
	public List<Image> myImages;
	public float limit = 0.8f;
	public float limit_max = 1f;
	public float speed = 0.3f;
	public Color initColor = Color.white;

	void Start()
	{
		if (myImages == null || myImages.Count == 0)
		{
			myImages = new List<Image>() { GetComponent<Image>() };
		}

		// Drops destroyed or unassigned entries, including a null GetComponent result.
		myImages.RemoveAll(im => !im);

		progress = limit;
	}

	void Update()
	{
		Glow();
	}

	private void Glow()
	{
		if (direction)
		{
			progress -= Time.fixedDeltaTime * speed;

			foreach (Image image in myImages)
			{
				Color color = initColor;
				color.a = progress;
				image.color = color;
			}

			// Alpha is written before this check, so it can pass a bound by one step. With speed
			// 0.3 and a 0.02 fixed step, each frame moves 0.006.
			if (progress <= limit || Random.value <= chanceToChangeDir)
			{
				direction = false;
			}
		}
		else
		{
			progress += Time.fixedDeltaTime * speed;

			foreach (Image image in myImages)
			{
				Color color = initColor;
				color.a = progress;
				image.color = color;
			}

			if (progress >= limit_max || Random.value <= chanceToChangeDir)
			{
				direction = true;
			}
		}
	}
}
