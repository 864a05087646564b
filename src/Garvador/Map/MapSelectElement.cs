using UnityEngine;

namespace Garvador.Map
{
	/// <summary>
	/// Части карты, которые могут быть выделены для куба. Создаются из файлов.
	/// </summary>
	public class MapSelectElement
	{
		private GameObject gameObject;
		private Transform uTransform;
	
		private int iRotate;			// Поворот в 90 градусов
		/// <summary>
		/// Bit flags are tested with &amp; 2 and &amp; 4, so 6 flips on both axes.
		/// </summary>
		private int iFlip;				// Отражение. 1-Свободно. 2-Горизонтально. 4-Вертикально.

		private int iNodeX;				// Позиция на канве по x
		private int iNodeY;				// Позиция на канве по y

		private MapElementConfig		config;
		private NodesArray				nodesArray;				// Измененный массив для расчетов
		private NodesArray				nodesArrayOrigin;		// Массив оригинал
		private Map						map;
	
		// Инициализация пустая
		public MapSelectElement()
		{
		}
		public bool active
		{
			get
			{
				return gameObject != null;
			}
		}
		// Инициализация при создании
		public void Init( MapElementConfig _meConfig, Map _map )
		{
			map = _map;
		
			config = _meConfig;

			// Генрация масива
			nodesArrayOrigin = new NodesArray( config.nodes, config.sizeX, config.sizeY );
			// Первоначальная генерация массива
			nodesArray = new NodesArray( nodesArrayOrigin );
			// Создаем игровой объект
			gameObject = Garvador.System.Res.Instance().InstPref( "map2d/elements/"+(CAMapEditor.caveSkin?"Cave/":"Prison/")+config.sid );
			gameObject.GetComponent<CAMapElement>().InitForEditor();
			// Получаем трансформацию объекта
			uTransform = gameObject.GetComponent<Transform>();
			// Matches the scale set again in Flip, so a later flip keeps the same size.
			float scale = 1.5f;
			uTransform.localScale = new Vector3( scale, scale, scale );
			iFlip = 0;
			iRotate = 0;
		}
	
		// Инициализация функция загрузки
		public void Init( MapElementConfig _meConfig, MapEData _meData, Map _map )
		{
			// Базовая инициализация
			Init( _meConfig, _map );
			// Поворот
			Rotate = _meData.rotate;
			// Позиция
			SetPos( _meData.x, _meData.y );
			// Флип
			Flip = _meData.flip;
		}
	
		// Высвобождение ресурсов
		public void Release()
		{
			if(null != gameObject)
			{
				GameObject.Destroy(gameObject);
				gameObject = null;
			}
		}
	
		// Задание позиции на канве
		public void SetPos( int _nodeX, int _nodeY )
		{
			iNodeX = _nodeX;
			iNodeY = _nodeY;
			// Устанавливаем позицию
			float x = _nodeX - map.SizeX * 0.5f;
			float y = _nodeY - map.SizeY * 0.5f;
			// Uses the transformed size, so a rotated piece must get its rotation before SetPos,
			// as the loading Init does.
			x += nodesArray.sizeX * 0.5f;
			y += nodesArray.sizeY * 0.5f;

			gameObject.transform.position = new Vector3( x, y, 0.0f );
		}
	
		// Получение элемента за позицию на канве
		public int NodeX{ get {return iNodeX; } }
		public int NodeY{ get {return iNodeY; } }
	
		// Задание поворота
		public int Rotate
		{
			get{ return iRotate; }
			set
			{
				iRotate = value;
			
				// Values other than 1-3 show no rotation, yet the array below is still rotated
				// that many times.
				switch( iRotate )
				{
					case MapEData.ROTATE_0:
					default:	uTransform.localEulerAngles = new Vector3( 0.0f, 0.0f, 0.0f );		break;
					case MapEData.ROTATE_90:		uTransform.localEulerAngles = new Vector3( 0.0f, 0.0f, 90.0f );		break;
					case MapEData.ROTATE_180:		uTransform.localEulerAngles = new Vector3( 0.0f, 0.0f, 180.0f );	break;
					case MapEData.ROTATE_270:		uTransform.localEulerAngles = new Vector3( 0.0f, 0.0f, 270.0f );	break;
				}
			
			
				// Пересчитываем массив
				nodesArray = new NodesArray( nodesArrayOrigin );
				nodesArray.Transform( iFlip, iRotate );
			}
		}
	
		// Получение массива
		public NodesArray Nodes{ get{ return nodesArray; } }

		public int Flip
		{
			get{ return iFlip; }
			set
			{
				iFlip = value;
			
				// Задаем отражение по x
				float scale = 1.5f;
				Vector3 scaleVec = new Vector3( scale, scale, scale );
				if( (iFlip & MapEData.FLIP_X) > 0 ) scaleVec.x = -scaleVec.x;
				if( (iFlip & MapEData.FLIP_Y) > 0 ) scaleVec.y = -scaleVec.y;
			
				uTransform.localScale = scaleVec;
			
				// Пересчитываем масссив
				nodesArray = new NodesArray( nodesArrayOrigin );
				nodesArray.Transform( iFlip, iRotate );
			}
		}
	}
}
