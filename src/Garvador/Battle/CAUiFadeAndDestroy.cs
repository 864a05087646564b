/*
 * Fades a UI object by lowering the alpha of its Image components every frame, then destroys it.
 * Start collects the images. Update subtracts smoothDeltaTime times speed from the alpha, so going
 * from 1 to 0 at speed 2 takes about half a second.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Garvador.System;
using UnityEngine;
using UnityEngine.Networking;
using Random = UnityEngine.Random;
using UnityEngine.UI;


namespace Garvador.Battle
{
	public class CAUiFadeAndDestroy : MonoBehaviour {

		float fAlpha = 1.0f;

		float speed = 2.0f;

		List<Image> listImages = new List<Image>();
		// Use this for initialization
		void Start ()
		{
			this.listImages = new List<Image>(this.gameObject.GetComponentsInChildren<Image>());
			Image image = this.gameObject.GetComponent<Image>();

			if (null != image)
			{
				this.listImages.Add(image);
			}
		}
		
		// Update is called once per frame
		void Update ()
		{
			this.fAlpha -= Time.smoothDeltaTime * this.speed;

			// Once the alpha reaches zero or below, the object is destroyed instead of being
			// repainted, so the last visible frame keeps a small positive alpha.
			if (this.fAlpha > 0f)
			{
				foreach (Image image in this.listImages)
				{
					Color color = image.color;
					color.a = this.fAlpha;
					image.color = color;
				}
			}
			else
			{
				Destroy(this.gameObject);
			}

		}
	}

}
