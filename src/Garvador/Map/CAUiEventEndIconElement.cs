/*
 * Map event end icon that takes its sprites and hint texts from Init data and always reports that
 * it should show a hint.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garvador.Map {
	public class CAUiEventEndIconElement : AHintable {
		public Image bg;
		public Image icon;

		private string header;
		private string desc;

		public override bool shouldHint {
			get { return true; }
		}

		protected override string GetHintDesc() {
			return this.desc;
		}

		protected override string GetHintHeader() {
			return this.header;
		}

		public void Init( CAUiMapEvent.EndIconData data ) {
			this.header = data.header;
			this.desc = data.desc;

			// Without a background in the data, the sprite already on bg is kept.
			if ( data.bg ) {
				this.bg.sprite = data.bg;
			}
			this.icon.sprite = data.icon;
		}
	}
}
