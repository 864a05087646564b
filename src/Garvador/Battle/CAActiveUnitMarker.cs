/*
 * Keeps a marker object on the position of a chosen unit's drawer. SetUnit turns the marker on,
 * plays the "in" animation and moves it to the unit at once. After that, Update repeats the copy
 * each frame until Hide turns the object off.
 */
using UnityEngine;

namespace Garvador.Battle
{
	public class CAActiveUnitMarker : MonoBehaviour
	{
		private enum EMoveMode
		{
			DontSet,
			Up,
			MoveUp
		}
		Unit								selectUnit;
		Transform							uTransform;
		Animator							animator;
		EMoveMode							moveMode = EMoveMode.DontSet;
		float posY;
		void Start()
		{
			uTransform	= gameObject.GetComponent<Transform>();
			animator	= gameObject.GetComponent<Animator>();
		}
		void Update()
		{
			Process(Time.smoothDeltaTime);
		}
		void Process(float _dt)
		{
			if (selectUnit != null)
			{
				// The position is copied only while the unit is not released, so after release the
				// marker stays where it last was until Hide or a new SetUnit.
				if (selectUnit.IsReleased()==false)
				{
					uTransform.position = selectUnit.drawer.uTransform.position;
				}
			}
		}
		public void Hide()
		{
			gameObject.SetActive(false);
		}
		public void SetUnit(Unit _unit)
		{
			gameObject.SetActive(true);
			selectUnit				= _unit;
			animator.Play("in");
			Process(0.0f);
		}
	}
}
