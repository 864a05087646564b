using UnityEngine;

namespace Garvador.Map
{
    // Часть пути
    public class MapPathElement
    {
        public CAMapElement  	mapElement;             // Часть, если это часть пути
        public MapDoor       	door;                   // Дверь, если это дверь
        public bool				room;					// Это комната
        // Инициализируем как комнату
        public void InitMapElement( CAMapElement _e )
        {
            mapElement = _e;
            room = true;
        }
        // Инициализируем как дверь
        public void InitMapDoor( MapDoor _door )
        {
            // Leaves room false, which is what makes GetPos read door.pos.
            door = _door;
        }
        // Получаем позицию точки
        public Vector3 GetPos()
        {
            // Defaults to the door branch unless InitMapElement was called, so an element with
            // neither init returns door.pos on a null door.
            if( room )
            {
                return mapElement.GetActionPos();
            } else
            {
                return door.pos;
            }
        }
    }
}
