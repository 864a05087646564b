/*
 * Base enemy-turn AI, bound to one unit by Init. OnStartAction collects the indexes of abilities
 * that the unit's place allows and that have at least one target. It then uses a random one, or
 * ends the turn through NextUnitTurn when none qualifies. Subclasses override OnStartAction and
 * call UseAbility, which activates the ability on TorroRen and, by default, starts the attack on a
 * given or random target.
 */
using System.Collections.Generic;
using Garvador.System;
using UnityEngine;

namespace Garvador.Battle
{
    public class UnitAi
    {
        protected Unit unit;

		public bool randomAbility = true;

		public bool outFromPrepNow = false;


		public virtual void Init(Unit _unit)
        {
            unit = _unit;
        }

        /// <summary>
        /// With no target given, a random unit from GetTargetByAbility is attacked. If that list is
        /// empty, the ability stays active and no attack starts. Passing startAttack false only
        /// activates the ability.
        /// </summary>
        protected void UseAbility(int _i, Unit _uTarget = null, bool startAttack = true)
        {
            TorroRen game = TorroRen.me;


            game.ActiveUnitAbility(_i);


            if (true == startAttack)
            {
                if (null == _uTarget)
                {
                    //выбирает случайную цель
                    List<Unit> targetsList = TorroRen.me.GetTargetByAbility(this.unit, unit.abilities[_i]);
                    if (targetsList.Count > 0)
                    {
                        int iTarget = UnityEngine.Random.Range(0, targetsList.Count);
                        game.StartAttack(targetsList[iTarget]);
                    }
                }
                else
                {
                    game.StartAttack(_uTarget);
                }
            }
        }

        //Возвращает кол-во живых героев
        protected int NumLifeAlly()
        {
            // Counts living units at TorroRen.indexesPosEnemies, the group the subclasses treat as
            // this unit's own side.
            return TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosEnemies).Length;
        }

        public virtual void OnStartTurn()
        {

        }

        public virtual void OnStartAction()
        {
            TorroRen game = TorroRen.me;
            //Получаем список активных скилов
            List<int> listActiveSkillId = new List<int>();
            for (int i = 0; i < this.unit.abilities.Length; i++)
            {
                bool activeSkill = this.unit.IsPlaceForAbility(this.unit.abilities[i]);
                if ((true == activeSkill) && (0 < TorroRen.me.GetTargetByAbility(this.unit, this.unit.abilities[i]).Count))
                {
                    listActiveSkillId.Add(i);
                }
            }
            // With no usable ability, the turn passes to the next unit.
            if (0 == listActiveSkillId.Count)
            {
                game.NextUnitTurn();
            }
            else
            {
                //выбираем случайную
                int iRandomAbility = listActiveSkillId[UnityEngine.Random.Range(0, listActiveSkillId.Count)];
                this.UseAbility(iRandomAbility);
            }
        }
    }
}
