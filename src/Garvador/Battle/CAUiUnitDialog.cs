/*
 * A speech bubble is placed over a unit according to its battle position and then run by a
 * three-state machine in Update. Characters are typed in one at a time, the full text stays for a
 * fixed time, and then the image and text fade out before the object destroys itself. Init must
 * run first: it wraps the text to 26-character lines with the static ResolveTextSize and positions
 * the bubble.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garvador.Battle
{
	public class CAUiUnitDialog : MonoBehaviour
	{
		enum EStatus { GoShow, Showed, GoHide };
		EStatus status;

		public Text uiText;
		public Image uiImage;

		/// <summary>
		/// Countdown to the next typed character. It falls by showTextSpeed per second, and one
		/// character is added each time it reaches zero, which is about 50 characters a second.
		/// </summary>
		float processNextChar = 0;

		float showTime = 1.5f;

		float showTextSpeed = 50f;

		string textShowed = string.Empty;
		string textToShow = string.Empty;

		/// <summary>
		/// Alpha during the fade-out. It falls by 2 per second, so the fade lasts about half a
		/// second.
		/// </summary>
		float processHide = 1f;

		public void Init(Unit _unit, string _text)
		{
			textToShow = ResolveTextSize(_text, 26);
			// Battle positions 0 to 7 each get a fixed x, and any other position keeps x 212. The
			// y is always -211.
			Vector2 v2Pos = new Vector2(212f, -211f);
			switch (_unit.GetPlace().gamePos)
			{
				case 0:
					v2Pos.x = 62f;
					break;
				case 1:
					v2Pos.x = 283f;
					break;
				case 2:
					v2Pos.x = 463f;
					break;
				case 3:
					v2Pos.x = 665f;
					break;
				case 4:
					v2Pos.x = 962f;
					break;
				case 5:
					v2Pos.x = 1183f;
					break;
				case 6:
					v2Pos.x = 1363f;
					break;
				case 7:
					v2Pos.x = 1565f;
					break;
			}
			gameObject.GetComponent<RectTransform>().anchoredPosition = v2Pos;

		}

		/// <summary>
		/// Greedy wrap: words are added to the current line until one more would pass lineLength,
		/// and then the line is flushed. The buffer starts empty, so the first line begins with a
		/// space, which the final Substring drops. Example with lineLength 10 and "aa bb cc dd": "
		/// aa bb cc" is 9 long and adding dd makes 12, so the result is "aa bb cc\ndd".
		/// </summary>
		public static string ResolveTextSize(string input, int lineLength)
		{

			//Split every word to a array
			string[] wordArray = input.Split(' ');

			//Find number of words
			int totalWords = wordArray.Length;

			//Create a new empty string for result
			string result = string.Empty;

			//Temporary string for adding up words
			//until the length of the line gets long enough to
			//break it into a new line
			string tempString = "";

			for (int i = 0; i < totalWords; i++)
			{
				string lineWithWord = tempString + " " + wordArray[i];
				if (lineWithWord.Length > lineLength)
				{

					result += tempString + "\n";
					tempString = wordArray[i];
				}
				else
				{
					// A word that is exactly "\n", separated by spaces, forces a line break and
					// starts an empty line.
					if (wordArray[i] == "\n")
					{
						Debug.Log("!!!!!!!!!");
						result += tempString + "\n";
						tempString = string.Empty;
					}
					else
					{
						tempString = lineWithWord;
					}

				}
			}
			result += tempString;
			return result.Substring(1, result.Length - 1);
		}

		void Update()
		{
			switch (status)
			{
				case EStatus.GoShow:
					ProcessGoShow(Time.smoothDeltaTime);
					break;
				case EStatus.Showed:
					ProcessShowed(Time.smoothDeltaTime);
					break;
				case EStatus.GoHide:
					ProcessGoHide(Time.smoothDeltaTime);
					break;
			}
		}

		private void ProcessGoShow(float _dt)
		{
			processNextChar -= _dt * showTextSpeed;
			//add char
			if (processNextChar <= 0)
			{
				// Moves the first remaining character into the shown text. When only one character
				// was left, the state switches to Showed.
				string c = textToShow.Substring(0, 1);
				textShowed += c;
				uiText.text = textShowed;
				if (textToShow.Length <= 1)
				{
					status = EStatus.Showed;
				}
				else
				{
					textToShow = textToShow.Substring(1);
				}
				// The canvas and this object's LayoutGroup are rebuilt at once so the bubble
				// resizes to the new text in the same frame.
				Canvas.ForceUpdateCanvases();
				{

					UnityEngine.UI.LayoutGroup g = gameObject.GetComponent<UnityEngine.UI.LayoutGroup>();
					g.CalculateLayoutInputHorizontal();
					g.CalculateLayoutInputVertical();
					g.SetLayoutHorizontal();

					LayoutRebuilder.ForceRebuildLayoutImmediate(g.transform as RectTransform);
				}
				// Adding one instead of resetting to one keeps the leftover time, so the average
				// rate holds even though at most one character is typed per frame.
				processNextChar += 1;
			}
		}

		private void ProcessShowed(float _dt)
		{
			showTime -= _dt;
			if (showTime <= 0)
			{
				status = EStatus.GoHide;
			}
		}

		private void ProcessGoHide(float _dt)
		{
			processHide -= _dt * 2f;
			if (processHide <= 0)
			{
				GameObject.Destroy(this.gameObject);
			}
			else
			{
				uiImage.color = new Color(1f, 1f, 1f, processHide);
				uiText.color = new Color(1f, 1f, 1f, processHide);
			}
		}
	}
}
