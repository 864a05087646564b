using System;
using System.Collections.Generic;
using System.Linq;
using Iratus;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Garvador.Map
{
	public class MapPathfinder
	{
		/// <summary>
		/// Graph node for one map element; id equals its index in elements and in map.ListElements.
		/// </summary>
		private class MapPFElement
		{
			public int                              id;
			public int                              distance;
			public bool                             deadEnd;
			/// <summary>
			/// Directed passages through a plot room: key is the room entered from, value lists the
			/// rooms reachable from that entry.
			/// </summary>
			public Dictionary<MapPFElement, List<MapPFElement>> connectWithConditions = new Dictionary<MapPFElement, List<MapPFElement>>();
			public List<MapPFElement>               connectTo = new List<MapPFElement>();

			public MapPFElement(int _id)
			{
				id = _id;
			}
		}

		/// <summary>
		/// One candidate route; ordering by element count makes Min() pick the route with the
		/// fewest rooms.
		/// </summary>
		private class MapPFPlot : IComparable<MapPFPlot>
		{
			public List<MapPFElement> plot = new List<MapPFElement>();
			public int                currentDst;

			public MapPFPlot Clone()
			{
				return new MapPFPlot
				{
					plot = new List<MapPFElement>(plot), 
					currentDst = currentDst
				};
			}

			public int CompareTo(MapPFPlot other)
			{
				return plot.Count - other.plot.Count;
			}
		}

		// Поле
		private Map                 map             ;
		private MapPFElement[]      elements        ;

		public static bool needStop;

		// Инициализация
		public MapPathfinder(Map _map)
		{
			// Конфигурация
			this.map = _map;
			// Элементы
			List<CAMapElement> list = map.ListElements;
			elements = new MapPFElement[list.Count];
			// Создаем элементы
			for(int i=0; i<elements.Length; i++)
			{
				elements[i] = new MapPFElement(i);
			}
			// Устанавливаем соединения
			for(int i=0; i<elements.Length; i++)
			{
				MapPFElement        e       = elements[i];
				CAMapElement        node    = list[i];
				// A room with plot entries ignores its doors and gets only conditional links, so
				// its connectTo stays empty.
				if (node.nodeData.plot.Count == 0)
				{
					// Перебираем все соединения
					for(int j=0; j<node.doors.Count; j++)
					{
						// Дверь
						MapDoor     d       = node.doors[j];
						// Проверяем с какой стороны соединяется дверь
						if(d.elementFrom.nodeData.id == i) // Слева
						{
							// Добавляем соединение
							e.connectTo.Add(elements[d.elementTo.nodeData.id]);
						} else if(d.elementTo.nodeData.id == i) // Справа
						{
							e.connectTo.Add(elements[d.elementFrom.nodeData.id]);
						} else
						{
							Debug.Log("----------------------OMG----------------------");
						}
					}
				}
				else
				{
					for (int j = 0; j < node.nodeData.plot.Count; ++j)
					{
						var from = elements[node.nodeData.plot[j].fromID];
						var to = elements[node.nodeData.plot[j].toID];
						if (!e.connectWithConditions.ContainsKey(from))
						{
							e.connectWithConditions.Add(from, new List<MapPFElement>());
						}
						if (!e.connectWithConditions[from].Contains(to))
						{
							e.connectWithConditions[from].Add(to);
						}
					}
				}

				// Any room with a non-empty trigger stops paths from passing through it when dead
				// ends are checked.
				if (!ArrayUtils.IsNullOrEmpty(node.nodeData.trigger))
					e.deadEnd = true;
			}
		}

		// Поиск пути на карте. Возвращает массив всех идентификаторов элементов карты.
		public int[] PlotPath(CAMapElement _from, CAMapElement _to, List<MapData.MapPathData> prevCells, bool needCheckDeadEnds = false)
		{
			// Сбрасываем все дистанции в -1
			for(int i=0; i<elements.Length; i++)
			{
				elements[i].distance = -1;
			}
			// Отправляем все в одном направлении...
			PushToMap(_to.nodeData.id, 0);
			// Если начальная точка достижима, начинаем поиск пути
			if(elements[_from.nodeData.id].distance != -1)
			{
				// Index of the start in the walked history; -1 or 0 means there is no earlier cell
				// to treat as the previous one.
				int id = prevCells.FindIndex(p => p.id == _from.nodeData.id);
				// Затем просто достаем все пути до начальной точки в обратом направлении
				List<MapPFPlot> tempPath = new List<MapPFPlot>();
				RecurseMin(elements[_from.nodeData.id], elements[_to.nodeData.id],
				           id <= 0 ? null : FindRealPrevCell(_from.nodeData.id, prevCells.Select(c => c.id).ToList(), id - 1),
				           new MapPFPlot(), tempPath, needCheckDeadEnds);
				if (tempPath.Count > 0)
				{
					// Ties in length go to whichever shortest route Min() meets first.
					return tempPath.Min().plot.Select(p => p.id).ToArray();
				}
				else
				{
					return null;
				}
			} else
			{
				return null;
			}
		}

		/// <summary>
		/// Walks back through the history until a route from an earlier cell to fromID exists, and
		/// returns the cell just before fromID on it; null when the history runs out.
		/// </summary>
		private MapPFElement FindRealPrevCell(int fromID, List<int> prevCellsID, int lastUsedIndex)
		{
			var prev = lastUsedIndex == 0 ? null : elements[prevCellsID[lastUsedIndex - 1]];
			List<MapPFPlot> tempPath = new List<MapPFPlot>();
			RecurseMin(elements[prevCellsID[lastUsedIndex]], elements[fromID], prev, new MapPFPlot(), tempPath, false);
			if (tempPath.Count == 0)
			{
				return lastUsedIndex == 0 ? null : 
					FindRealPrevCell(fromID, prevCellsID, lastUsedIndex - 1);
			}
			
			var plot = tempPath.Min().plot;
			return plot.LastOrDefault(p => p.id != fromID);
		}

		// Поиск: добавляет в outList все пути, в конечную точку = _target
		private void RecurseMin(MapPFElement _e, MapPFElement _target, MapPFElement previousElem, MapPFPlot outList, List<MapPFPlot> allResults, bool needCheckDeadEnd)
		{
			// The start cell itself is never cut off, since the check needs a non-empty plot.
			if (needCheckDeadEnd && _e.deadEnd && _e.id != _target.id && outList.plot.Count != 0)
			{
				return;
			}
			// Добавляем ид
			outList.plot.Add(_e);
			// Пишем текущий путь
			outList.currentDst = _e.distance;
			// Если мы еще не в конечной точке. 
			if (_e != _target)
			{
				// An empty connectTo marks a plot room, whose exits depend on which room the path
				// came from.
				if (_e.connectTo.Count == 0)
				{
					foreach (var key in _e.connectWithConditions)
					{
						if (key.Key == previousElem)
						{
							for (int j = 0; j < key.Value.Count; ++j)
							{
								var elem = key.Value[j];
								// Besides the immediate predecessor, a room already on this route is
								// skipped unless it is a plot room, whose exits depend on the way in,
								// so a loop of rooms ends.
								if (elem.distance != -1 && elem != previousElem && (elem.connectTo.Count == 0 || !outList.plot.Contains(elem)))
									RecurseMin(elem, _target, _e, outList.Clone(), allResults, needCheckDeadEnd);
							}
						}
					} 
				}
				else
				{
					// Далее идем по всем соседям
					for (int i = 0; i < _e.connectTo.Count; i++)
					{
						// Проверяем, что элемент вообще достижим. И сосед это не тот откуда мы пришли
						MapPFElement             connect     = _e.connectTo[i];
						if(connect.distance != -1 && connect != previousElem && (connect.connectTo.Count == 0 || !outList.plot.Contains(connect)))
						{
							// Находим самый лучший путь
							RecurseMin(connect, _target, _e, outList.Clone(), allResults, needCheckDeadEnd);
						}
					}
				}
			} else
			{
				// Если дошли, сохраняем путь
				allResults.Add(outList.Clone());
			}
		}
		
		// Заносит расчетную дистанцию до указанной точки
		private void PushToMap(int _id, int _dist)
		{
			// Ищем какой-то наш схематичный элемент
			MapPFElement e = elements[_id];
			// Если дистанция до точки меньше чем мы хотим то выходим 
			if(e.distance != -1 && e.distance <= _dist) return;
			// Пишем дистанцию
			e.distance = _dist;
			// Рассчитываем дистанцию для соседей 
			int d = _dist+1;
			for(int i=0; i<e.connectTo.Count;i++)
			{
				PushToMap(e.connectTo[i].id, d);
			}
			foreach (var py in e.connectWithConditions)
			{
				// Plot rooms spread distance only to their entry keys, not to the rooms listed as
				// conditional exits.
				PushToMap(py.Key.id, d);
			}
		}

		// Получить всех достижимых соседей
		// Возвращает ид точек куда можно перейти из текущей точки
		public int[] GetNeighbours(CAMapElement _startPoint, List<MapData.MapPathData> previousCells)
		{
			var res = new List<int>();
			var doneCells = new List<KeyValuePair<int, int>>();
			var point = elements[_startPoint.nodeData.id];
		    
			int id = previousCells.FindIndex(p => p.id == _startPoint.nodeData.id);
			var prevPoint = id <= 0 ? null : FindRealPrevCell(_startPoint.nodeData.id, previousCells.Select(e => e.id).ToList(), id - 1);

            // Standing on a trigger room other than "start" allows moving only to that same room.
            if (_startPoint.nodeData.trigger != string.Empty && _startPoint.nodeData.trigger != "start")
			{
                return new []{_startPoint.nodeData.id};
			}

			FindNeighbourCells(point, prevPoint, doneCells, res);
			// doneCells grows inside this loop, so the loop walks breadth-first through every
			// non-trigger cell it reaches.
			for (int i = 0; i < doneCells.Count; ++i)
			{
				if (doneCells[i].Key == -1)
				{
					prevPoint = null;
				}
				else
				{
					prevPoint = elements[doneCells[i].Key];
				}
				point = elements[doneCells[i].Value];
				FindNeighbourCells(point, prevPoint, doneCells, res);
			}
			
			return res.ToArray();
		}

		private void FindNeighbourCells(MapPFElement point, MapPFElement prevPoint, List<KeyValuePair<int, int>> doneCells, List<int> res)
		{
			var prevID = prevPoint != null ? prevPoint.id : -1;
			for (int i = 0; i < point.connectTo.Count; ++i)
			{
				PushNeighbours(doneCells, res, point.connectTo[i].id, prevID);
			}

			List<MapPFElement> connected;
			if (prevPoint != null && point.connectWithConditions.TryGetValue(prevPoint, out connected))
			{
				for (int i = 0; i < connected.Count; ++i)
				{
					PushNeighbours(doneCells, res, connected[i].id, prevID);
				}
			}
		}

		private void PushNeighbours(List<KeyValuePair<int, int>> doneCells, List<int> res, int neighbour, int prevElem)
		{
			// Each cell is expanded once; trigger cells are collected as results and not walked
			// through.
			if (!doneCells.Any(n => n.Value == neighbour) && !res.Contains(neighbour))
			{
				var trigger = map.ListElements[neighbour].nodeData.trigger;
				// Only a trigger other than "start" stops the walk; empty and "start" cells are
				// passed through.
				if (trigger != string.Empty && trigger != "start")
				{
					res.Add(neighbour);
				}
				else
				{
					doneCells.Add(new KeyValuePair<int, int>(prevElem, neighbour));
				}
			}
		}
	}
}
