namespace Garvador
{
    using global::System;
    using global::System.Reflection;
    using global::System.Collections.Generic;
    using Garvador.System;
    using Garvador.Battle;


    [Serializable]
    public class BuffConfig : UnitStat
    {
	    /// <summary>
	    /// IsPositive matches only "Buff", "Shield" and "Stand", case-sensitive. Any other type
	    /// counts as negative in the dump.
	    /// </summary>
	    public string type = string.Empty;					// Check Buff.Init()
	    public string sid;
	    public string name = string.Empty;
	    public string desc = string.Empty;
        public string hackDesc = string.Empty;
	    public string icon = string.Empty;
	    public string fx = string.Empty;
        public string fx_target = string.Empty;
	    public bool infinite;
        public bool endOnAttackEnd;
        public bool endOnMove;
        public bool ignoreImmune;
        public bool bossImmune;
        public bool allwayCopyСonsumable;       // Всегда передавать консумабли, если цель не неуязвима
        public bool dontDispel;                 // Не может быть снят диспелем
        public bool minusOnEnd;
        public bool endIfPrepOut;               // Заканчивает действие, если юнит покидает поле боя (прыжок, позиция)
        public bool one;                        // Уникальный бафф. если есть на цели - нельзя добавить еще раз
        public int maxCount;
        public bool endOnDamage;                // Закончить на следующем фазе после получения урона
        public int damageTarget;                // Таргет урона (прямое изменение hp) (тот кто делает !!!). 0 - урон, 1 - лечение урона, 2 - лечение
        public float debuffDamage;              // Урон дебаффа. если указан, дамаг не зависит от цели (!!! команда, исп. бафф)
        public int dreadDamageTarget;           // Страх. Урон равен урону цели (+- maxCount дамага), Скилл который переключает этот бафф должен быть типа DamageTypeDirect (!!! команда, исп. бафф)
        public int buffTurn = 1;                // Количество ходов в течении которых бафф начинает после
        public int chanceRedirectDamageToForward;// Вероятность перехватить урон на себя (попадает рядом, может пройти мимо)
        public bool redirectDamageToForward;    // Принудительно перехватывает урон на себя (попадает рядом, может пройти мимо)
        public bool redirectDamageToCaster;     // Принудительно перехватывает весь урон на кастера
        public bool redirectDamageToTargets;    // Принудительно перехватывает весь урон на кастера, но разделяяет его
        public bool redirectDamageToCasterWithCheck; // Мгновенный бафф, при нанесении урона по другой цели может перекинуть его на кастера
        public bool skipTurn;                   // Не дает ходить
        public bool bloodCurse;                 // Добавляет ходы пропущенного врага
        public int chanceSkipTurn;              // Шанс пропуска хода для флага skipTurn
        public int chanceItemDrop;              // Шанс дропа предмета при применении баффа
        public bool dropItemIfEscape;           // При применении баффа предмет дропает и если отступил, либо шанс увеличивается в зависимости от типа скилла. !!! использует переменную chanceItemDrop
        public int chanceChangePos;             // Шанс изменения позиции. !!! Деф переменная debuffDamage, отвечает шанс срабатывания дебаффа на скилл (аналог броска кости на предмет)
        public string targetColor = string.Empty;		    // Color [name|hex] (RED) or (1-186)
	    public float hhPower = 1;			    // Если баффа нет на цели, то при попадании баффом, UnitView тяжелее отлетает назад
        public float targetIdleSpeed = 1;		// скорость иделя анимации
        public string removeFromSavedTargetsOnEnd = string.Empty;

        public BuffConfig()
        {
        }

        public bool IsPositive()
        {
            if (this.type == "Buff" || this.type == "Shield" || this.type == "Stand")
                return true;
            else
                return false;
        }

        /// <summary>
        /// Field order from reflection is not guaranteed. GetDump uses the same GetFields call, so
        /// header and rows line up only for this exact type.
        /// </summary>
        public static string GetDumpHeader()
        {
            string header = string.Empty;

            // Only public instance fields are listed, which includes fields inherited from
            // UnitStat.
            foreach (var f in typeof(BuffConfig).GetFields())
                header += f.Name + ";";

            // The extra column matches the IsPositive value that GetDump appends last.
            return header += "Positive;";
        }

        public string GetDump()
        {
            string dump = string.Empty;

            // The dump uses the runtime type's fields. A subclass with extra fields would shift
            // the columns against the header.
            foreach (var f in this.GetType().GetFields())
            {
                if (f.Name == "name" || f.Name == "desc")
                {
                    // Name and desc are exported as localized text, not keys. Untranslated entries
                    // marked NEED_LOC become empty cells.
                    string locStr = LocKit.Get(f.GetValue(this) as string, false).text;

                    if (locStr.StartsWith("NEED_LOC"))
                        locStr = string.Empty;

                    // Values are joined with ';' unescaped, so text containing ';' breaks the
                    // column alignment.
                    dump += locStr + ";";
                }
                else
                    dump += f.GetValue(this) + ";";
            }

            return dump += this.IsPositive() + ";";
        }
    }
}
