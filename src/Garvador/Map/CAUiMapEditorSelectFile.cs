/*
 * Map editor dialog that lists the files in the maps folder as buttons. A clicked file or a typed
 * name becomes the editor's mapName, then save or load runs, depending on the mode passed to Open.
 * Start registers the static instance and hides the panel, so buttons can reach it through me.
 * Each Setup destroys the old buttons before rebuilding the list.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Garvador.System;

namespace Garvador.Map {
	
	public class CAUiMapEditorSelectFile : MonoBehaviour {

		public static CAUiMapEditorSelectFile me;

		public GameObject		goButtonsContent;
		public InputField		ifFileName;

		List<CAUiMapEditorSelectFileButton> listButtons = new List<CAUiMapEditorSelectFileButton>();

		bool bSaveMode = false;

		void Start() {
			me = this;
			gameObject.SetActive( false );
		}

		public void Open( bool _save ) {
			bSaveMode = _save;
			
			gameObject.SetActive( true );
			Setup();
		}

		void ReleaseButtons() {
			for ( int i = 0; i < listButtons.Count; i++ ) {
				Destroy( listButtons[i].gameObject );
			}

			listButtons.Clear();
		}

		public void OnFileSelect( string _text ) {
			// Buttons show full file names, so the extension is stripped here, while OnOk uses the
			// typed name as entered.
			CAMapEditor.me.mapName = Path.GetFileNameWithoutExtension(_text);

			if ( bSaveMode ) {
				CAMapEditor.me.GoSave();
			} else {
				CAMapEditor.me.GoLoad();
			}

			Close();
		}

		public void OnOk() {
			CAMapEditor.me.mapName = ifFileName.text;
			
			if ( bSaveMode ) {
				CAMapEditor.me.GoSave();
			} else {
				CAMapEditor.me.GoLoad();
			}

			Close();
		}

		public void Close() {
			gameObject.SetActive( false );
		}

		public void Setup() {
			ReleaseButtons ();

			string[] names = Directory.GetFiles( Configs.GetDataPath() + "DB/maps/" );
			for ( int i = 0; i < names.Length; i++ ) {
				PushFileButton( Path.GetFileName( names[i] ));
			}
		}

		void PushFileButton( string _fileName ) {

			GameObject bit = Res.Instance().InstPref( "dev/mapEditor/btnFile" );

			CAUiMapEditorSelectFileButton b = bit.GetComponent<CAUiMapEditorSelectFileButton>();
			b.SetText( _fileName );
			b.transform.SetParent( goButtonsContent.transform );
			b.transform.localScale = Vector3.one;


			listButtons.Add ( b );
		}

	}

}
