/*
 * File list button that, when clicked, passes its own label text to the select-file dialog.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garvador.Map {
	public class CAUiMapEditorSelectFileButton : MonoBehaviour {
		public Text text;

		public void SetText( string _text ) {
			text.text = _text;
		}

		public void OnBtn() {
			CAUiMapEditorSelectFile.me.OnFileSelect( text.text );
		}

	}
}
