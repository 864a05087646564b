using UnityEngine;


namespace Garvador.System {
	/// <summary>
	/// Setting Text word-wraps it for the TextMesh, aiming for lineLength characters per line.
	/// </summary>
	public class CATextMesh : MonoBehaviour {
		private string sText;
		private TextMesh textMesh;
		public int lineLength = 10;

		public CATextMesh () {

		}
		public string Text {
			get {
				return sText;
			}
			set {
				// Skips the re-wrap when the value is unchanged.
				if (sText == value) {
					return;
				}
				sText = value;
				if (null == textMesh) {
					textMesh = GetComponent<TextMesh> ();
				}
				if (null != textMesh) {
					textMesh.text = ResolveTextSize (sText);
				}
			}
		}

		string ResolveTextSize(string input)
		{
			//Split the string into individual words and push them into an array.
			string[] words = input.Split(" "[0]);

			//Declare and initialise helper vars.
			string newSentence = "";
			// Every line after the first is built with a leading space from temp, and the first
			// has one too.
			string line = "";

			//Loop through each word and build a string (newSentence) containing new lines.
			foreach(string item in words)
			{
				//Temporary string used to test current line lenght + next word to be added.
				string temp = line + " " + item;

				//If the lenght of the current line + next word are larger than (>) the max lenght then:
				// - Add the line to the newSentence var.
				// - Ad a new line charactert to the new Senetence var.
				// - Clear the línea var.
				// - Add the next item to the line string and a leading spacer.
				if(temp.Length > lineLength)
				{
					// A word longer than lineLength still fills a line by itself; when the very
					// first word is too long, an empty line comes before it.
					newSentence = newSentence + line + "\n";
					line = item;
				}
				else
				{
					//Otherwise add the next word and leading spacer to the líne string.
					line = temp;
				}
			}

			//Add the line to the new string to ensure fragments are equal or less than the max number of characters.
			newSentence = newSentence + line;

			// Drops the leading space of the first line. The input must be non-empty: with an
			// empty string, Substring(1, -1) throws.
			return newSentence.Substring(1,newSentence.Length-1);
		}

	}
	
}
