/*
 * Serializable holder for two float distances, plus an attack-kind enum whose last entry,
 * TypesNum, has the value 3.
 */
using System;
using System.Xml.Serialization;

namespace Garvador
{
	[Serializable]
	public class AttackShowParam
	{
		public enum EType
		{
			Melee,
			Range,
			Midle,
			TypesNum,
		}
		public float				distFirstUnit;
		public float				distFirstEnemy;
	}


}
