/*
 * Draws the player pawn on the map and moves it in one of two ways: a straight glide between two
 * points, or a teleport that fades out, jumps, then fades back in. The owner must call Process
 * every frame with the elapsed time; it advances whichever motion is running and then writes the
 * pawn's position to the transform. Both kinds of motion flip the animator's "switch" trigger.
 * StartTeleport and EndTeleport share the fired flag, so each call fires the trigger only once per
 * state change. When a motion finishes, the result is reported to CAMapGame.me.
 */
using UnityEngine;

namespace Garvador.Map
{
	/// <summary>
	/// Отрисовывает юнита на карте
	/// </summary>
	public class MapUnit
	{
		// Константы
		private enum ETeleport
		{
			None,
			OutFromRoom,
			InRoom
		}

		// Игровой объект пон
		public GameObject gameObject;
		// Трансформация пона
		private Transform uTransform;
		private Animator animator;
	
		// Параметры телепортации в другую комнату
		private ETeleport teleport = ETeleport.None; // Происходит телепортация
		private float teleportProcess = 0.0f; // Процессов телепорта в другую комнату
		private CAMapElement teleportRoom; // В какую комнату телопортируемся
	
		// Идем в точку
		private bool bMoveToPoint = false; // Двигаемся в точку
		private float moveProcess = 0.0f; // Процесс перехода в точку 0..1
		private float moveProcessSpeed = 0.0f; // Скорость перехода в точку
		private Vector3 moveFrom; // Перемещаемся из точки
		private Vector3 moveTo; // Перемещаемся в точку
		// Итоговая позиция пона
		private Vector3 pos = Vector3.zero;
		public bool inProcess{get;private set;}

		public void Init(Transform _parent)
		{
			gameObject = Garvador.System.Res.Instance().InstPref("map2d/units/player");
			// СТандартный скейл
			uTransform = gameObject.GetComponent<Transform>();
			uTransform.SetParent(_parent);
			float scale = defScale; 
			uTransform.localScale = new Vector3( scale, scale, scale );
			animator = gameObject.GetComponent<Animator>();
		}
		// Спрятать
		public void Hide()
		{
			gameObject.SetActive( false );
		}
		// Установить позицию в канве
		public void SetPos(float _x, float _y)
		{
			pos.x = _x;
			pos.y = _y;
		}
		// Заменить позицию на комнату
		public void MoveToRoom(CAMapElement _room, bool isTeleport)
		{
			if (!isTeleport)
			{
				if (_room)
					MoveToPoint(_room.GetActionPos());
			}
			else
			{
				teleportRoom = _room;
			
				// Включаем покраску
				StartTeleport();
			
				// The teleport starts at progress 1. Process counts it down to 0 at teleportSpeed,
				// which takes 0.5 s at a speed of 2. It then moves the pawn and counts back up to
				// 1 over another 0.5 s.
				teleport = ETeleport.OutFromRoom;
				teleportProcess = 1.0f;
			}
		}
	
		// Поитн
		public void MoveToPoint(Vector3 _point)
		{
			bMoveToPoint = true;
			moveFrom = pos;
			moveTo = _point;
			moveProcess = 0.0f;
			Vector3 dist = moveTo - moveFrom;
			// Progress runs from 0 to 1, so dividing 5 by the distance gives a fixed speed of 5
			// units per second. For example, a distance of 2.5 gives a rate of 2 per second and a
			// 0.5 s glide. If the distance is zero, the float division gives infinity and the
			// glide ends on the next Process call.
			moveProcessSpeed = 5.0f / dist.magnitude;
		
			// Включаем подсветку
			StartTeleport();
		}
	
		// Покидаем комнату
		public void MoveToRoom(Vector3 _point, bool isTeleport)
		{
			if (isTeleport)
			{
				// Setting targetPos here means Process lands on this point instead of looking up
				// teleportRoom's action position.
				targetPos = _point;

				// Включаем покраску
				StartTeleport();
			
				teleport = ETeleport.OutFromRoom;
				teleportProcess = 1.0f;
			}
			else
			{
				MoveToPoint(_point);
			}
		}
	
		bool fired = false;
		Vector3? targetPos;
		void StartTeleport()
		{
			Debug.Log("startTeleport");
			// The fired flag keeps repeated starts from firing the trigger twice. EndTeleport
			// fires it again only if a start actually fired it.
			if (!fired)
			{
				animator.SetTrigger("switch");
			}
			fired = true;
		}
	
		public void EndTeleport()
		{
			Debug.Log("endTeleport");
			if (fired)
			{
				animator.SetTrigger("switch");
			}
			fired = false;
		}
	
		// Расчет
		float defScale = 1.6f;

		float teleportSpeed = 2f;

		public void Process( float _dt )
		{
			if( teleport == ETeleport.OutFromRoom )
			{
				teleportProcess -= _dt * teleportSpeed;
			
				if( teleportProcess <= 0.0f )
				{
					teleportProcess = 0.0f;
					teleport = ETeleport.InRoom;
				
					EndTeleport();

					// This overload takes a room and leaves targetPos empty, so the landing point
					// is taken from the room at the moment of the jump.
					if (!targetPos.HasValue)
					{
						targetPos = teleportRoom.GetActionPos();
					}

					pos.x = targetPos.Value.x;
					pos.y = targetPos.Value.y;
				}
			} else if( teleport == ETeleport.InRoom )
			{
				teleportProcess += _dt* teleportSpeed;
			
				if( teleportProcess >= 1.0f )
				{
					teleportProcess = 1.0f;
					teleport = ETeleport.None;
					targetPos = null;
					// Arrival is reported only after the fade-in is complete. The room is then
					// cleared so a later teleport starts fresh.
					CAMapGame.me.OnRoomIn( teleportRoom );
					teleportRoom = null;
				}
			}
		
			if( bMoveToPoint )
			{
				moveProcess += _dt* moveProcessSpeed;
			
				if( moveProcess >= 1.0f )
				{
					bMoveToPoint = false;
					moveProcess = 1.0f;
				}
			
				pos = Vector3.Lerp( moveFrom, moveTo, moveProcess );
			
				// The callback runs after the final Lerp, so the pawn already sits exactly on
				// moveTo.
				if (!bMoveToPoint)
				{
					CAMapGame.me.OnUnitMovedToPoint();
				}
			}

			uTransform.localPosition = pos;
		}
	}
}
