using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// CALocaleGetter class.
/// </summary>
[RequireComponent(typeof(Text))]
public class CALocaleGetter : MonoBehaviour
{
	void Awake()
	{
		// получить клиент текст
		Text text = GetComponent<Text>();
		// заменить текст по локализации
		text.text = Garvador.System.LocKit.Get(text.text).text;
		// удалить компонент
		Destroy(this);
	}
}
