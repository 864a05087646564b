/*
 * Fades the toShow image in on hover and out again. Pointer enter starts a fade-in from alpha 0,
 * while pointer exit or OnDisable clear needToShow, and Update moves alpha by speed per second up
 * to 0.6, or down to zero and then disables the image. Setting BLOCKED to true forces the fade-in
 * and ignores hover; setting it false starts the fade-out.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Garvador
{
	public class MouseOverScript : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
	{
		public void OnPointerEnter(PointerEventData eventData)
		{
			if (!this.active)
			{
				return;
			}
			if (this.blocked)
			{
				return;
			}
			if (this.needToShow)
			{
				return;
			}
			this.toShow.enabled = true;
			this.needToShow = true;
			// Alpha starts at 0; at speed 3, Update brings it to 0.6 in about 0.2 seconds.
			this.toShow.color = new Color(1f, 1f, 1f, 0f);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			this.needToShow = false;
		}

		public UnityEngine.UI.Image toShow;

		public bool active = true;

		private bool blocked;

		private bool needToShow;

		private float speed = 3f;

		public bool BLOCKED
		{
			set
			{
				this.blocked = value;
				if (!this.blocked)
				{
					if (this.needToShow)
					{
						this.needToShow = false;
						return;
					}
				}
				else if (!this.needToShow)
				{
					this.toShow.enabled = true;
					this.needToShow = true;
					this.toShow.color = new Color(1f, 1f, 1f, 0f);
				}
			}
			get
			{
				return this.blocked;
			}
		}

		private void OnDisable()
		{
			// Subtracting a full alpha drives it to zero or below at once, so the next fade starts
			// from invisible.
			this.toShow.color -= new Color(0f, 0f, 0f, 1f);
			this.needToShow = false;
		}

		private void Update()
		{
			// An inactive script hides the image, but the fade logic below still runs.
			if (!this.active)
			{
				this.toShow.enabled = false;
			}
			if (this.needToShow)
			{
				// The fade-in stops once alpha reaches 0.6 and can overshoot by one frame's step.
				if (this.toShow.color.a < 0.6f)
				{
					this.toShow.color += new Color(0f, 0f, 0f, Time.deltaTime * this.speed);
					return;
				}
			}
			else
			{
				this.toShow.color -= new Color(0f, 0f, 0f, Time.deltaTime * this.speed);
				if (this.toShow.color.a <= 0f)
				{
					this.toShow.enabled = false;
				}
			}
		}
	}
}
