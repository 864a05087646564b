using UnityEngine;
using System.IO;
using System.Text;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Garvador.System {
	// обертка для единичного обхекта локализации
	// спомощью этой структуры описывается его повидению в дизайнере,
	// парсинг и сохранение используеться unity стандартными методами,
	[Serializable]
	public class LKData {
		public LocToken[] tokens;
	}

	[Serializable]
	public class LocToken {
		public string sid;
		public string text;
		public string[] values;

		// данный параметр не связан с языком, просто пометка что данный лок токен нужно локализировать
		public bool needLoc;
		public override string ToString ()
		{
			return text;
		}
	}

	/// <summary>
	/// A singleton holding tokens for the current language. Load fills the default language first,
	/// then overlays the saved locale, so missing keys fall back to the default.
	/// </summary>
	public class LocKit {
		private static LocKit me;
		// задаеться извне но тотвичает за язык
		public static string defLangue = "english";

		// локализация единичного обхекта кода
		private Dictionary<string, LocToken> dictLoc = new Dictionary<string, LocToken>();

		// то же самое только для сохранения порядка
		private List<LocToken> listToken = new List<LocToken>();

		// если этот класс язык полчился определяет из памяти
		// если в памяти нет записи то задаеться defLangue
		// после выясняет наличие файла NEED_LOC.txt, если такой есть, то убирает из него повторяющиеся строки
		public static LocKit Instance () {
			if (me == null) {
				string localSettings = SettingsData.Load().locale;

				Load(defLangue);
				if (defLangue != localSettings) {
					Load(localSettings);
				}

				// появилась доп функция, сбор недостоюащих фраз
				string needLocPath = Path.Combine(UnityEngine.Application.persistentDataPath, "NEED_LOC.txt");

				// Rewrites the missing-phrase log without duplicate lines, keeping first-seen
				// order.
				if (File.Exists(needLocPath)) {
					File.WriteAllLines(needLocPath, File.ReadAllLines(needLocPath, Encoding.UTF8).GroupBy(delegate(string l) {
						return l;
					}).Select(delegate(IGrouping<string, string> l) {
						return l.Key;
					}).ToArray(), Encoding.UTF8);
				}
			}
			return me;
		}

		/// <summary>
		/// An unknown sid gets a placeholder token that is cached and appended to NEED_LOC.txt,
		/// unless dontWarning is set, in which case null is returned.
		/// </summary>
		public static LocToken Get (string _sid, bool dontWarning = false) {
			Instance ();
			
			LocToken res = null;
			if (me.dictLoc.TryGetValue (_sid, out res)) {
				return res;
			}

			if (dontWarning) {
				return null;
			}
			// если токена нет, то создаем
			Debug.Log ("LocKit token " + _sid + " dont found");

			var tk = new LocToken();
			tk.sid = _sid;
			tk.text = "NEED_LOC " + _sid + "!!!";
			tk.needLoc = true;
			me.dictLoc.Add(_sid, tk);
			me.listToken.Add(tk);
			string needLocPath = Path.Combine(UnityEngine.Application.persistentDataPath, "NEED_LOC.txt");

			File.AppendAllText(needLocPath, _sid + "\n", Encoding.UTF8);
			return tk;
		}
		
		/// <summary>
		/// Unlike Get, a miss is neither cached nor logged to the file; the placeholder text is
		/// returned through _res.
		/// </summary>
		public static bool TryGet(string _sid, out string _res)
		{
			Instance ();
			
			LocToken token = null;
			bool res = me.dictLoc.TryGetValue (_sid, out token);
			if (res) {
				_res = token.text;
				return true;
			}
			Debug.Log ("LocKit token " + _sid + " dont found");
			
			var tk = new LocToken();
			tk.sid = _sid;
			tk.text = "NEED_LOC " + _sid + "!!!";
			
			_res = tk.text;
			return false;
		}
		public static string currentLangue = "english";
		public static void Load (string _language) {
			if (me == null) {
				me = new LocKit();
			}
			currentLangue = _language;
			// Only the list is cleared; dictLoc keeps earlier entries, which is what allows the
			// overlay.
			me.listToken.Clear ();

			List<string> allPhraseList = new List<string> ();
			string superStringPath = Configs.GetDataPath() + "DB/language/" + _language + "/";
			var allPhraseFile = Directory.GetFiles(superStringPath);
			allPhraseList = allPhraseFile.Where(p => p.EndsWith(".json")).ToList().Select(File.ReadAllText).ToList();

			var allTokensList = new List<LocToken>();
			foreach (var jsPhrase in allPhraseList) {
				// A file that fails to parse is logged and skipped; the remaining files still
				// load.
				try {
					var data = JsonUtility.FromJson<LKData>(jsPhrase);
					allTokensList.AddRange(data.tokens);
				} catch(Exception) {
					Debug.Log("error loc jsonData:\n" + jsPhrase);
					// skip
				}
			}
			var superToken = new LKData();
			superToken.tokens = allTokensList.ToArray();

			for (int i=0; i<superToken.tokens.Length; i++) {
				var tk = superToken.tokens[i];
				if (ArrayUtils.IsNullOrEmpty(tk.text)) {
					// skip void phrase
					continue;
				}
				// Later files overwrite earlier ones with the same sid, but listToken then holds
				// both.
				me.dictLoc[tk.sid] = tk;
				me.listToken.Add (tk);
			}
		}

		public static void Dump () {
			// OpenWrite does not truncate, so a shorter dump leaves old bytes at the end. Dump
			// needs Instance to have run already.
			FileStream fs = File.OpenWrite (Configs.GetDataPath () + "DB/language/dump.txt");
			if (fs != null) {
				StreamWriter sw = new StreamWriter (fs);
				for (int i=0; i<me.listToken.Count; i++) {
					var tk = me.listToken [i];

					// Newlines are escaped so each sid and phrase stays on a single line.
					string sid = tk.sid.Replace ("\n", "\\n");
					string phrase = tk.text.Replace ("\n", "\\n");

					sw.Write (sid + "\n");
					sw.Write (phrase + "\n");
				}

				sw.Close ();
				fs.Close ();
				Debug.Log ("language dumped");
			}else {
				Debug.Log ("error dump language");
			}
		}
	}

}
