/*
 * Base class for entries in a horizontal initiative strip. Each entry carries its round and type,
 * fades in after a short delay, and slides to the positions given by SetPosX and SetPosY. Init
 * must run before any positioning because it fetches the RectTransform, and the owning panel calls
 * Process every frame. Subclasses change the spacing to the next entry, the offsets and how alpha
 * is shown.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Garvador.Battle
{
public class CAUiInitObject  : MonoBehaviour
{
	public enum EType
	{
		DontSet,
		Separator,
		Unit,
	}
	/// <summary>
	/// Sort comparison that orders entries by ascending round.
	/// </summary>
	public static int CompareByRound( CAUiInitObject _a, CAUiInitObject _b)
	{
		return _a.iRound - _b.iRound;
	}
	public EType type = EType.DontSet;
	/// <summary>
	/// The panel clears this flag before each rebuild and sets it again for every entry it keeps;
	/// entries left false are faded out.
	/// </summary>
	public bool isNeeded = true;
	float fShowDelay = 0.5f;
	/// <summary>
	/// Resting Y used on the first placement; subclasses change it before calling base Init.
	/// </summary>
	protected float defY = -10f;
	public int iRound = 0;
	public RectTransform rectTransform;
	bool firstPosSet = true;

	protected Color color;
	protected Image image;
	protected float offsetX = 0;

	/// <summary>
	/// Starts the entry invisible: grey with alpha 0, and SetAlpha(0) for subclass parts.
	/// </summary>
	public void Init(int _round)
	{
		image = gameObject.GetComponent<Image>();
		color = new Color(0.5f, 0.5f, 0.5f, 0);
		if ( null != image )
		{
			image.color = color;
		}
		SetAlpha(0);
		rectTransform = gameObject.GetComponent<RectTransform>();
		iRound = _round;
	}


	float posX=0;
	float posY=0;
	bool bMoveTo = false;
	float moveTarget=0;
	const float constStartMoveSpeed = 100f;
	const float constMoveAcc = 500f;
	float moveSpeed = constStartMoveSpeed;
	/// <summary>
	/// The first call places the entry at once. Later calls start a slide, and the speed is reset
	/// to 100 only when no slide is running, so retargeting mid-slide keeps the current speed.
	/// </summary>
	public void SetPosX( float _x )
	{
		if ( firstPosSet )
		{
			firstPosSet = false;
			posX = _x;
			posY = defY;
			rectTransform.anchoredPosition = new Vector2(posX + offsetX, posY);
		}
		else
		{
			if ( !bMoveTo )
			{
				moveSpeed = constStartMoveSpeed;
			}

			bMoveTo = true;
			moveTarget = _x;
		}
	}
	bool bMoveY = false;
	float moveYTarget=0;
	float moveSpeedY = 150f;
	/// <summary>
	/// Vertical moves run at a constant 150 per second, and Process only handles them while no
	/// horizontal move is running.
	/// </summary>
	public void SetPosY( float _y )
	{
		bMoveY = true;
		moveYTarget = _y;
	}

	/// <summary>
	/// Horizontal distance the panel advances after placing this entry.
	/// </summary>
	public virtual float GetOffsetNext()
	{
		return 120f;
	}

	protected virtual void SetAlpha(float _a)
	{

	}

	protected virtual void SetColor(Color _color)
	{
		if ( image != null )
		{
			image.color = color;
		}
	}
	/// <summary>
	/// After fShowDelay runs out, alpha rises by 2 per second, so it reaches 1 in 0.5 s. Leftward
	/// slides start at 100 per second and gain 500 per second each second, while rightward slides
	/// keep the current speed; both stop exactly on the target.
	/// </summary>
	public virtual void Process( float _dt )
	{
		if ( color.a < 1.0f )
		{
			fShowDelay -= _dt;
			if ( fShowDelay <= 0 )
			{
				color.a += _dt*2;
				if ( color.a > 1)
				{
					color.a = 1f;
				}
				SetColor(color);
				SetAlpha(color.a);
			}
		}
		if ( bMoveTo)
		{
			if ( posX == moveTarget )
			{
				bMoveTo = false;
			}
			else if ( posX > moveTarget )
			{
				posX -= _dt * moveSpeed;
				moveSpeed += _dt*constMoveAcc;
				if (posX <= moveTarget )
				{
					posX = moveTarget;
					bMoveTo = false;
				}
				rectTransform.anchoredPosition = new Vector2(posX + offsetX, posY);
			}
			else if ( posX < moveTarget )
			{
				posX += _dt*moveSpeed;
				if (posX >= moveTarget )
				{
					posX = moveTarget;
					bMoveTo = false;
				}
				rectTransform.anchoredPosition = new Vector2(posX + offsetX, posY);
			}
		}
		else if ( bMoveY)
		{
			if ( posY == moveYTarget )
			{
				bMoveY = false;
			}
			else if ( posY > moveYTarget )
			{
				posY -= _dt * moveSpeedY;
				if (posY <= moveYTarget )
				{
					posY = moveYTarget;
					bMoveY = false;
				}
				rectTransform.anchoredPosition = new Vector2(posX + offsetX, posY);
			}
			else if ( posY < moveYTarget )
			{
				posY += _dt*moveSpeedY;
				if (posY >= moveYTarget )
				{
					posY = moveYTarget;
					bMoveY = false;
				}
				rectTransform.anchoredPosition = new Vector2(posX + offsetX, posY);
			}
		}

		// While moving, the local z is kept at 0.
		if ( bMoveY || bMoveTo )
		{
			Vector3 lp = rectTransform.localPosition;
			lp.z = 0;
			rectTransform.localPosition = lp;
		}

	}
}

}
