using UnityEngine;

namespace Garvador.Battle
{
	/// <summary>
	/// An object (idol, tower, trap) that an ability leaves on a battle slot. It hits the unit
	/// standing there with dread when a unit comes onto the slot and on each turn of its owner,
	/// and it lasts until its rounds run out or its owner releases it. A released object stays in
	/// the slot and owner lists with life set to false, as callers release it while walking them.
	/// </summary>
	public class ObjectInPlace
	{
		public bool life;
		public ObjectInPlaceConfig config;
		public CAUnitPlace place;

		Unit owner;
		/// <summary>
		/// The owner's stats when the object is placed, so its hits stay fixed, as burn buffs do.
		/// </summary>
		UnitStat ownerStateOnAdd;
		int roundsLeft;
		int ownerTurnLeft;
		bool applyFirstUnit;
		GameObject goMesh;

		/// <summary>
		/// The object is placed during its owner's attack. The unit already on the slot is hit
		/// once the owner is back on its place, unless dontApplyFirstUnit is set.
		/// </summary>
		public void Init(CAUnitPlace _place, ObjectInPlaceConfig _config, Unit _owner)
		{
			life = true;
			place = _place;
			config = _config;
			owner = _owner;
			roundsLeft = config.roundsLeft;
			ownerTurnLeft = config.ownerTurn;
			applyFirstUnit = !config.dontApplyFirstUnit;

			ownerStateOnAdd = new UnitStat();
			ownerStateOnAdd.CopyFrom(_owner.currentStat, true);

			if (config.mesh != null && config.mesh != string.Empty)
			{
				goMesh = Garvador.System.Res.Instance().InstPref(config.mesh, place.transform.position, null);
			}
		}

		public void OnNewUnitOnPos(Unit _unit)
		{
			// The first unit has left the slot, so it is no longer hit on the owner's return.
			applyFirstUnit = false;
			DreadToUnit(_unit, config.dreadOnNewUnit);
		}

		public void OnOwnerOnReturnToBackPlace()
		{
			if (!life || !applyFirstUnit) return;
			applyFirstUnit = false;

			DreadToUnit(place.GetLifeUnit(), config.dreadOnNewUnit);
		}

		/// <summary>
		/// At the start of each owner turn the unit on the slot takes dreadOnTurn and the damage.
		/// With ownerTurn above 0 the object is released after that many owner turns.
		/// </summary>
		public void OnTurnOwner()
		{
			// Each hit looks up the unit again, so a unit killed by one hit takes no more.
			DreadToUnit(place.GetLifeUnit(), config.dreadOnTurn);
			if (config.magicDamageBySelfAttack != 0 || config.magicDamageByHpPercent != 0)
				DamageToUnit(place.GetLifeUnit(), config.magicDamageBySelfAttack, config.magicDamageByHpPercent, true);
			if (config.physicDamage != 0)
				DamageToUnit(place.GetLifeUnit(), config.physicDamage, 0, false);

			if (config.ownerTurn > 0)
			{
				ownerTurnLeft--;
				if (ownerTurnLeft <= 0)
					Release();
			}
		}

		/// <summary>
		/// Called at the start of each round. roundsLeft -1 keeps the object for the whole battle.
		/// </summary>
		public void OnRoundEnd()
		{
			if (roundsLeft < 0) return;
			roundsLeft--;
			if (roundsLeft <= 0)
				Release();
		}

		public void OwnerPrepOut()
		{
			if (config.releaseInPrepOut)
				Release();
		}

		public void OwnerIsDie()
		{
			if (config.releaseIfCasterDie)
				Release();
		}

		public void Release()
		{
			if (!life) return;
			life = false;
			if (null != goMesh)
			{
				// Same end as a buff effect: particles fade out before the object is destroyed.
				goMesh.AddComponent<CAStopEmitterAndDestroy>();
				goMesh = null;
			}
		}

		/// <summary>
		/// Dread is the factor times the owner's dread range, as the ability tooltip shows it.
		/// Example: factor 0.5 with dread 6..10 gives 3..5.
		/// </summary>
		void DreadToUnit(Unit _unit, float _dread)
		{
			if (_dread == 0) return;
			if (_unit == null || _unit.IsReleased() || _unit.GetHp() <= 0) return;
			int damageMin, damageMax, dreadMin, dreadMax;
			ownerStateOnAdd.GetRealDamage(out damageMin, out damageMax, out dreadMin, out dreadMax);
			int iMin = Mathf.RoundToInt(_dread * dreadMin);
			int iMax = Mathf.RoundToInt(_dread * dreadMax);
			_unit.DreadDamage(owner, UnityEngine.Random.Range(iMin, iMax), "none", true);
		}

		/// <summary>
		/// Damage is the factor times the owner's attack range, plus a share of the target's
		/// current hp for magicDamageByHpPercent. The hit never misses or crits and is not
		/// countered; armor and dodge stop a physical hit, ward a magic one.
		/// </summary>
		void DamageToUnit(Unit _unit, float _damage, float _damageHpPercent, bool _magic)
		{
			if (_unit == null) return;
			int damageMin, damageMax, dreadMin, dreadMax;
			ownerStateOnAdd.GetRealDamage(out damageMin, out damageMax, out dreadMin, out dreadMax);

			UnitAffect af = new UnitAffect();
			af.caster = owner;
			af.damageMin = Mathf.RoundToInt(_damage * damageMin);
			af.damageMax = Mathf.RoundToInt(_damage * damageMax);
			af.damageHpPercent = _damageHpPercent;
			af.magicAttack = _magic;
			af.critNever = true;
			af.critNoSound = true;
			af.dontMiss = true;
			af.dontCounterAttack = true;
			af.animTarget = "none";

			_unit.Affect(af, false, false);
			if (!_unit.IsReleased() && _unit.GetHp() > 0)
				_unit.drawer.unitInfo.StartUpdateHp();
		}
	}
}
