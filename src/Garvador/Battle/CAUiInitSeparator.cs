/*
 * Round marker in the initiative strip that shows the round number, fades its text along with the
 * entry and takes no horizontal space.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Garvador.Battle
{
public class CAUiInitSeparator  : CAUiInitObject
{
	public Text textRound;
	Color textColor;

	public void Init(int _round)
	{
		// Set before base Init so the first SetPosX already uses these offsets.
		offsetX = -2;
		defY = -34;

		type = CAUiInitObject.EType.Separator;
		textRound.text = string.Empty + _round;
		textColor = textRound.color;
		base.Init(_round);
	}

	public override float GetOffsetNext()
	{
		return 0;
	}

	protected override void SetAlpha(float _a)
	{
		textColor.a = _a;
		textRound.color = textColor;
		base.SetAlpha(_a);
	}
}

}
