/*
 * Wraps text by adding a line break after the first space reached past _maxLen characters;
 * existing newlines reset the count.
 */
using UnityEngine;

namespace Garvador
{
	public class TextResolver
	{
		public TextResolver()
		{
		}

		public static string Split(string _text, int _maxLen)
		{
			string str = string.Empty;
			int lenLine = 0;
			for (int i = 0; i < _text.Length; ++i)
			{
				var chr = _text[i];
				lenLine++;
				if (chr == ' ')
				{
					str += chr.ToString();
					// With _maxLen 3, "ab cd ef" gives "ab cd \nef": the space at count 6 breaks
					// the line, the one at count 3 does not.
					if (lenLine > _maxLen)
					{
						lenLine = 0;
						str += '\n';
					}
				}
				else if (chr == '\n')
				{
					lenLine = 0;
					str += '\n';
				}
				else
					str += chr.ToString();
			}
			return str;
		}
	}
}
