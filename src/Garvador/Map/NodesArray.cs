/*
 * Holds a rectangular grid of ints in row-major order, where a cell is at index x + y*sizeX. It
 * can be mirrored on either axis and turned in quarter-turns. Each transform builds a new array
 * and swaps it in rather than editing the old one. Because of this, a copy made with the first
 * constructor can share data with its source and still be transformed without changing the source.
 */
using UnityEngine;

namespace Garvador.Map
{
	public class NodesArray
	{
		public int[]    data;
		public int      sizeX;
		public int      sizeY;

		public NodesArray( NodesArray _a )
		{
			data = _a.data;
			sizeX = _a.sizeX;
			sizeY = _a.sizeY;
		}
	
		// Задать начальные значения
		public NodesArray( int[] _data, int _sizeX, int _sizeY )
		{
			sizeX = _sizeX;
			sizeY = _sizeY;
		
			// В оригинале _data хранит наоборот
			data = new int[_data.Length];
			for( int y=0; y<sizeY; y++ )
			{
				for( int x=0; x<sizeX; x++ )
				{
					// The input rows are stored bottom to top, so rows are read in reverse. For
					// example, with sizeY 3, row 0 takes input row 2.
					data[x+y*sizeX] = _data[x+(sizeY-y-1)*sizeX];
				}
			}
		}
	
		// Получаем значение по данным (x,y)
		public int Get( int _x, int _y )
		{
			return data[_x+_y*sizeX];
		}
	
		// Отразить по независимости оси
		public void FlipX()
		{
			int _xLimite = sizeX-1;
			int[] newData = new int[data.Length];
			for( int y=0; y<sizeY; y++ )
			{
				for( int x=0; x<sizeX; x++ )
				{
					newData[(_xLimite-x)+y*sizeX] = data[x+y*sizeX];
				}
			}
			data = newData;
		}
	
		// Вращать и отражать массив Flip & Rotate
		public void Transform( int _flip, int _rotate )
		{
			if( (_flip&MapEData.FLIP_X) > 0 ) FlipX();
			if( (_flip&MapEData.FLIP_Y) > 0 ) FlipY();
			// Mirroring is applied before rotation, and _rotate counts quarter-turns. So flip 0
			// with rotate 2 turns the grid 180 degrees.
			for( int i=0; i<_rotate; i++ ) Rotate90();
		}
	
		// Отразить по независимости оси
		public void FlipY()
		{
			int _yLimite = sizeY-1;
			int[] newData = new int[data.Length];
			for( int y=0; y<sizeY; y++ )
			{
				for( int x=0; x<sizeX; x++ )
				{
					newData[x+(_yLimite-y)*sizeX] = data[x+y*sizeX];
				}
			}
			data = newData;
		}
	
		// Повернуть массив на 90 градусов CW
		public void Rotate90()
		{
			// Each source column, read from its last row up to row 0, becomes one new row, and the
			// width and height swap. For example, with a 2x3 grid, new row 0 is (0,2), (0,1),
			// (0,0), and new row 1 is (1,2), (1,1), (1,0).
			int[] newData = new int[data.Length];
		
			int nSizeX = sizeY;
			int nSizeY = sizeX;
		
			int nx = 0;
			int ny = 0;
		
			int px = 0;
			int py = sizeY-1;
		
			for( int i=0; i<data.Length; i++ )
			{
				newData[nx+ny*nSizeX] = data[px+py*sizeX];
			
				nx++;
				if( nx == nSizeX )
				{
					ny++;
					nx = 0;
				}
			
				py--;
				if( py < 0 )
				{
					py = sizeY-1;
					px++;
					if( px == sizeX )
						px = 0;
				}
			}
		
			data = newData;
			sizeX = nSizeX;
			sizeY = nSizeY;
		}
	}
}
