/*
 * Keeps the initiative strip: unit icons in turn order that run on into following rounds, with a
 * round separator before each new round, up to eight unit icons in total. Entries are reused
 * across rebuilds by matching unit and round and slide to their new positions, and entries that
 * are no longer needed get CAUiFadeAndDestroy. UpdateIniciative only sets a flag, so several
 * requests in one frame cause a single rebuild in Update. Update also ticks every entry and slides
 * the panel between its shown and hidden Y positions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Garvador.Battle
{
	public class CAUiInitPanel : MonoBehaviour
	{
		public static CAUiInitPanel me;

		public GameObject content;
		public Text textRound;

		const int maxUnitInPanel = 8;
		int unitCount = 0;

		enum EStatus
		{
			Showed,
			Hided,
			GoHide,
			GoShow,
		}

		EStatus status = EStatus.Hided;
		RectTransform rectTrasform;

		void Start()
		{
			me = this;
			rectTrasform = gameObject.GetComponent<RectTransform>();
		}


		bool needUpdateIniciative = false;
		public void UpdateIniciative()
		{
			needUpdateIniciative = true;
		}

		void Update()
		{
			if ( needUpdateIniciative )
			{
				needUpdateIniciative = false;
				Setup();
			}
			// Every entry's animation and the panel slide use smoothDeltaTime.
			float dt = Time.smoothDeltaTime;
			for ( int i=0; i<listInitObjects.Count; ++i )
			{
				CAUiInitObject io = listInitObjects[i];
				io.Process(dt);
			}

			// GoShow moves from 750 down to 573 at 800 per second, about 0.22 s, and GoHide moves
			// back; the settled states do nothing.
			switch ( status )
			{
				case EStatus.GoShow:
					posY -= moveSpeed*dt;
					if ( posY <= constShowedPos )
					{
						posY = constShowedPos;
						status = EStatus.Showed;
					}
					rectTrasform.anchoredPosition = new Vector2(0, posY);
				break;
				case EStatus.GoHide:
					posY += moveSpeed*dt;
					if ( posY >= constHidedPos )
					{
						posY = constHidedPos;
						status = EStatus.Hided;
					}
					rectTrasform.anchoredPosition = new Vector2(0, posY);
				break;
			}

		}

		const float constShowedPos = 573f;
		const float constHidedPos = 750f
			;
		const float moveSpeed = 800f;
		float posY = constHidedPos;
		public void Show()
		{
			if ( status == EStatus.Showed || status == EStatus.GoShow)
			{
				return;
			}

			status = EStatus.GoShow;
		}

		public void Hide()
		{
			if ( status == EStatus.Hided || status == EStatus.GoHide)
			{
				return;
			}

			status = EStatus.GoHide;
		}






		List<CAUiInitObject> listInitObjects = new List<CAUiInitObject>();

		/// <summary>
		/// Returns the first separator for that round, or null.
		/// </summary>
		public CAUiInitSeparator FindSeparator(int _round)
		{
			for( int i=0; i<listInitObjects.Count; ++i )
			{
				CAUiInitObject note = listInitObjects[i];
				if ( CAUiInitObject.EType.Separator != note.type ) { continue; }
				if ( note.iRound != _round ) { continue; }
				CAUiInitSeparator noteUnit = note as CAUiInitSeparator;
				return noteUnit;
			}

			return null;
		}

		/// <summary>
		/// Matches both the unit and the round, so the same unit gets separate entries in different
		/// rounds.
		/// </summary>
		public CAUiInitUnit FindUnit( Unit _u, int _round)
		{
			for( int i=0; i<listInitObjects.Count; ++i )
			{
				CAUiInitObject note = listInitObjects[i];
				if ( CAUiInitObject.EType.Unit != note.type ) { continue; }
				CAUiInitUnit noteUnit = note as CAUiInitUnit;
				if ( noteUnit.unit == _u && noteUnit.iRound == _round )
				{
					return noteUnit;
				}
			}

			return null;
		}


		/// <summary>
		/// Dead or released units give null and are not counted; every accepted unit increments
		/// unitCount, which the layout loop checks against maxUnitInPanel.
		/// </summary>
		CAUiInitUnit ActivateOrPushUnit(Unit _unit, int _round)
		{
			if (_unit.IsReleased()) { return null; }
			if ( _unit.GetHp() <= 0 ) { return null; }
			CAUiInitUnit unit = FindUnit( _unit, _round);
			if ( null == unit )
			{
				unit = PushUnit( _unit, _round );
			}
			else
			{
				unit.isNeeded = true;
			}
			unitCount ++;
			return unit;
		}

		public CAUiInitSeparator ActivateOrPushSeparator(int _round)
		{
			CAUiInitSeparator sep = FindSeparator( _round );
			if ( null == sep )
			{
				sep = PushSeparator(_round);
			}
			else
			{
				sep.isNeeded = true;
			}

			return sep;
		}

		public void Setup()
		{
			UpdatePositionByIniciative();
		}

		/// <summary>
		/// Marks all entries as not needed, then lays out the current unit and turn queue for the
		/// current round, and after that a separator plus all living units sorted by
		/// CompareByInitiative for each later round, until eight units are placed. Example: three
		/// living units, with the current unit plus one queued unit in round 5, give 2 icons,
		/// separator 6, 3 icons, separator 7 and 3 icons, which stops at 8.
		/// </summary>
		public void UpdatePositionByIniciative()
		{
			TorroRen gm = TorroRen.me;
			for( int i=0; i<listInitObjects.Count; ++i )
			{
				listInitObjects[i].isNeeded = false;
			}

			unitCount = 0;
			List<Unit> units = gm.GetUnitsList();

			List<Unit> unitsForSorting = new List<Unit>();
			for ( int i=0; i<units.Count; ++i )
			{
				Unit u = units[i];
				bool bAdd = true;
				if ( u == null ) { continue; }
				if ( u.IsReleased()) {bAdd = false;}
				if ( u.GetHp() <= 0 ) {bAdd = false;}
				if ( bAdd ) { unitsForSorting.Add(u); }
			}

			unitsForSorting.Sort(Unit.CompareByInitiative);
			int iround = gm.GetCurrentRound();
			textRound.text = string.Empty + iround;
			if ( unitsForSorting.Count == 0)
			{
				return;
			}

			// x starts at 40 and grows by each entry's GetOffsetNext; separators return 0, so they
			// share the next unit's x.
			float x = 40;

			// Works on a copy, so removing units here leaves TorroRen's queue untouched.
			List<Unit> listA = new List<Unit>(gm.GetTurnQueue());
			Unit currentUnit = gm.GetCurrentUnit();
			if ( currentUnit != null)
			{
				listA.Insert(0, currentUnit);
			}
			CAUiInitUnit firstInitUnit = null;
			while ( true )
			{
				while ( listA.Count > 0 )
				{
					Unit u = listA[0];
					listA.Remove(u);
					if ( u.GetHp() <= 0 || u.IsReleased() )
					{
						continue;
					}
					CAUiInitUnit iu = ActivateOrPushUnit( u, iround );
					if ( null == iu )
					{
						continue;
					}
						iu.SetPosX( x );
						x += iu.GetOffsetNext();
						if ( null == firstInitUnit )
						{
							firstInitUnit = iu;
						}
					if ( unitCount == maxUnitInPanel ) { break; }
				}

				if ( unitCount == maxUnitInPanel ) { break; }
				iround ++;
				CAUiInitSeparator sep = ActivateOrPushSeparator(iround);
				sep.SetPosX(x);
				x += sep.GetOffsetNext();

				listA = new List<Unit>(unitsForSorting);
			}

			// The first placed unit is moved to Y -30, apart from the default resting height of
			// -10.
			if ( firstInitUnit != null)
			{
				firstInitUnit.SetPosY(-30);
			}
			//Remove Unneeded Units.
			List<CAUiInitObject> lst = new List<CAUiInitObject>();
			for( int i=0; i<listInitObjects.Count; ++i )
			{
				CAUiInitObject io = listInitObjects[i];
				if ( io.isNeeded )
				{
					lst.Add(io);
				}else{
					io.gameObject.AddComponent<CAUiFadeAndDestroy>();
				}
			}
			listInitObjects = lst;
		}

		/// <summary>
		/// Creates a separator from the "ui/roundSeparator" prefab, registers it, initializes it
		/// and places it under content with reset scale and rotation.
		/// </summary>
		CAUiInitSeparator PushSeparator( int _iround )
		{
			//Init panel - separator prefab
			GameObject goInitSeparator = Garvador.System.Res.Instance().InstPref("ui/roundSeparator");
			CAUiInitSeparator initSep = goInitSeparator.GetComponent<CAUiInitSeparator>();
			listInitObjects.Add(initSep);

			initSep.Init(_iround);
			initSep.rectTransform.SetParent( content.transform);
			initSep.rectTransform.localScale = Vector3.one;
			initSep.rectTransform.localEulerAngles = Vector3.zero;
			return initSep;
		}

		/// <summary>
		/// Creates a unit entry from the "ui/initiativeUnit" prefab, registers it and parents it
		/// under content; dead or released units give null.
		/// </summary>
		CAUiInitUnit PushUnit( Unit _u, int _round)
		{
			if ( _u == null) {return null;}
			if ( _u.IsReleased() ) { return null; }
			if ( _u.GetHp() <= 0) {return null;}

			GameObject go = Garvador.System.Res.Instance().InstPref("ui/initiativeUnit");
			CAUiInitUnit initUnit = go.GetComponent<CAUiInitUnit>();
			listInitObjects.Add(initUnit);
			go.transform.SetParent( content.transform );
			go.transform.localScale = Vector3.one;
			go.transform.localEulerAngles = Vector3.zero;

			initUnit.Init(_u, _round);
			initUnit.isNeeded = true;

			return initUnit;
		}
	}
}
