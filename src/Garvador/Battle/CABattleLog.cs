/*
 * Keeps a battle log capped at 100 lines, newest first, and shows it as one UI text object per
 * line under content. Start sets the static me, so every static entry point needs Start to have
 * run first. Phrases can nest: PhraseBegin opens one and PhrasePart adds words to the innermost
 * open one. When PhraseEnd closes the outermost phrase, every phrase gathered since then is
 * printed with a full stop, and the phrase opened first ends up on top.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Garvador.System;
using UnityEngine.UI;

namespace Garvador.Battle
{
	public class CABattleLog : MonoBehaviour
	{
		class Phrase
		{
			public	string	text 	= string.Empty;
			public	bool	needComma = false;
		}
		const int							maxLogElements = 100;

		public GameObject					content;
		public static CABattleLog			me;
		Stack<Phrase>						stackPhrases = new Stack<Phrase>();
		List<Phrase>						listPhrases = new List<Phrase>();
		List<string>						listStrings = new List<string>();
		List<GameObject> 					listElements = new List<GameObject>();
		void Start()
		{
			me = this;
			gameObject.SetActive(false);
		}
		/// <summary>
		/// Each call destroys every line object and recreates them all from listStrings, so the
		/// cost grows with the number of lines.
		/// </summary>
		void Rebuild()
		{
			for(int i=0; i<listElements.Count; i++)
			{
				GameObject.Destroy(listElements[i]);
			}
			listElements.Clear();
			for(int i=0; i<listStrings.Count; i++)
			{
				GameObject go = Res.Instance().InstPref("ui/battleLogText");
				Text text = go.GetComponent<Text>();
				text.text = listStrings[i];
				listElements.Add(go);
				go.transform.SetParent(content.transform);
				go.transform.localScale    = Vector3.one;
				go.transform.localPosition = Vector3.zero;
			}
		}
		public static void Print(string _string)
		{
			// At the cap, the last (oldest) line is dropped before the new one is inserted at the
			// top, so the count never goes above 100.
			if (maxLogElements <= me.listStrings.Count)
			{
				me.listStrings.RemoveAt(me.listStrings.Count-1);
			}
			me.listStrings.Insert(0, _string);
			me.Rebuild();
		}

		public static void PhraseBegin(string _text)
		{
			Phrase newPhrase = new Phrase();
			newPhrase.text = _text;
			me.stackPhrases.Push(newPhrase);
			me.listPhrases.Add(newPhrase);
		}
		public static void PhrasePart(string _text)
		{
			// A part that arrives while no phrase is open is ignored.
			if (me.stackPhrases.Count==0)
			{
				return;
			}
			Phrase newPhrase = me.stackPhrases.Peek();
			if (newPhrase==null)
			{
				return;
			}
			// The first part is joined with a space and every later part with a comma. For
			// example, PhraseBegin("Orc"), then "hits", then "bleeds" gives "Orc hits, bleeds".
			if (newPhrase.needComma == true)
			{
				newPhrase.text 	= newPhrase.text + ", " + _text;
			}
			else
			{
				newPhrase.text 	= newPhrase.text + " " + _text;
				newPhrase.needComma = true;
			}
		}
		public static void PhraseEnd()
		{
			// Every PhraseEnd must match an earlier PhraseBegin, because Stack.Pop throws on an
			// empty stack.
			me.stackPhrases.Pop();
			if (me.stackPhrases.Count==0)
			{
				// The loop runs backwards because Print inserts at index 0. Phrases A then B print
				// B first, then A, so A sits above B.
				for (int i=me.listPhrases.Count-1; i>=0; i--)
				{
					Print(me.listPhrases[i].text + ".");
				}
				me.listPhrases.Clear();
			}
		}
	}
}
