/*
 * Flattens event configs into spreadsheet text. FullDump lays each root event (status not NotMain)
 * and the subevents its options open into one semicolon-separated grid saved as eventsDump.csv.
 * SimpleEventsDump writes one report per root into the EventsDump folder. Grid writes go through
 * shared row and column cursors, so each lands where the previous step left off. A visited-sid
 * list, shared by every method of an instance, keeps any event from being written twice.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Garvador.System;

namespace Garvador
{
    public class EventsDump
    {
        /// <summary>
        /// Current grid row. FullDump adds three after each root, which leaves two empty rows
        /// between roots.
        /// </summary>
        int currentString = 0;
        /// <summary>
        /// Next column to fill. It is reset to the nesting level whenever an event or option
        /// starts, so deeper branches sit further right. The grid is 1024 by 1024, so both cursors
        /// must stay below 1024.
        /// </summary>
        int currentColumn = 0;
        /// <summary>
        /// 1024 rows and 1024 coloms. Do not need dynamic array because no enough time
        /// </summary>
        string[][] array = new string[1024][];
        /// <summary>
        /// An sid is added before its config is looked up. An sid with no config is therefore
        /// skipped later too, and an event reached from several branches, or in a loop, appears
        /// only once.
        /// </summary>
        List<string> eventsSidChecked = new List<string>();


        public EventsDump()
        {
        }

        public static void FullDump()
        {
            EventsDump dump = new EventsDump();
            for (int i = 0; i < 1024; i++)
            {
                dump.array[i] = new string[1024];
            }

            List<MapEventConfig> eventsAll = Configs.ListEvents().Where((wv) => { return wv.status != MapEventConfig.MapEventStatus.NotMain; }).ToList();

            foreach (var item in eventsAll)
            {
                dump.GetEventFullDesc(item.sid, 0);
                dump.currentString++;
                dump.currentString++;
                dump.currentString++;
            }

            string res = string.Empty;
            for (int i = 0; i < dump.currentString; i++)
            {
                // Every row is joined in full, so each line carries 1023 separators, and
                // string.Join writes null cells as empty fields.
                res += string.Join(";", dump.array[i]) + "\n";
            }
            global::System.IO.File.WriteAllText(@"eventsDump.csv", res, Encoding.UTF8);
        }

        public static void SimpleEventsDump()
        {
            List<MapEventConfig> eventsAll = Configs.ListEvents().Where((wv) => { return wv.status != MapEventConfig.MapEventStatus.NotMain; }).ToList();

            // One instance serves every file. A root already written as a subevent in an earlier
            // file therefore gets an empty file.
            EventsDump dump = new EventsDump();
            global::System.IO.Directory.CreateDirectory(@"EventsDump/");

            foreach (var item in eventsAll)
            {
                if (item != null)
                    global::System.IO.File.WriteAllText(@"EventsDump/" + item.sid + ".csv", dump.GetSimpleDesc(item), Encoding.UTF8);
            }
        }

        void GetEventFullDesc(string eventSid, int level)
        {
            if (eventsSidChecked.Contains(eventSid))
                return;
            eventsSidChecked.Add(eventSid);

            // The level grows by two per nested event (one for the option, one for the subevent),
            // so this throws at the 50th nested event.
            if (level >= 100)
                throw new global::System.Exception();

            MapEventConfig _event = Configs.MapEvent(eventSid);
            currentColumn = level;

            if (_event == null)
                return;

            PushWithRightShift(eventSid);
            PushWithRightShift(LocKit.Get(_event.text).text);

            GetEventFullActionDescription(_event.action, _event.actionParam);
            level++;

            for (int i = 0; i < _event.options.Count; i++)
            {
                if (_event.options[i] != null)
                    GetEventOptionFullDescription(_event.options[i], _event.subEvents, level, _event.action, _event.actionParam);
            }
        }

        void PushWithRightShift(string value)
        {
            array[currentString][currentColumn] = value;
            currentColumn++;
        }

        void GetEventFullActionDescription(List<string> actions, List<string> actionsParam)
        {
            for (int i = 0; i < actions.Count; i++)
            {
                // battleResult is skipped here because the startBattle option reads its parameter
                // to label its win and loose branches.
                if (actions[i] != "battleResult")
                {
                    PushWithRightShift(actions[i]);
                    PushWithRightShift(actionsParam[i]);
                }
            }
        }

        /// <summary>
        /// Starts a new row at column level with six cells: action, option text, reward text, the
        /// literal IF, condition and its parameter. Branching actions then add one labelled row per
        /// branch, and the target subevent continues that row from column level + 1.
        /// </summary>
        void GetEventOptionFullDescription(MapEventOption opt, List<string> subevents, int level, List<string> acts, List<string> actsParams)
        {
            currentColumn = level;
            currentString++;

            PushWithRightShift(opt.action);
            PushWithRightShift(LocKit.Get(opt.text + "_options").text);
            PushWithRightShift(LocKit.Get(opt.text + "_reward").text);
            PushWithRightShift("IF");
            PushWithRightShift(opt.condition);
            PushWithRightShift(opt.conditionParam);

            switch (opt.action)
            {
                case "startBattle":
                    array[currentString][level] += "." + opt.actionParam;
                    // The event must have a battleResult action whose parameter is two
                    // slash-separated subevent indexes, win first. With "2/5", a win opens
                    // subevents[2] and a loss opens subevents[5].
                    string[] actionParams = actsParams[acts.FindIndex((string a) => { return a == "battleResult"; })].Split('/');
                    array[currentString + 1][level] = "win." + actionParams[0];

                    currentString++;
                    GetEventFullDesc(subevents[int.Parse(actionParams[0])], level + 1);

                    currentString++;
                    array[currentString][level] = "loose." + actionParams[1];
                    GetEventFullDesc(subevents[int.Parse(actionParams[1])], level + 1);

                    break;
                case "chooseOne":
                    string[] chooseActionParams = opt.actionParam.Split('/');
                    for (int i = 0; i < chooseActionParams.Length; i++)
                    {
                        currentString++;
                        array[currentString][level] = chooseActionParams[i];
                        // Only the part before the first dot is parsed as the index. So "3.x"
                        // opens subevents[3], while the whole entry stays as the row label.
                        GetEventFullDesc(subevents[int.Parse(chooseActionParams[i].Split('.')[0])], level + 1);
                    }
                    break;
                case "openSub":
                    currentString++;
                    array[currentString][level] = opt.actionParam;
                    GetEventFullDesc(subevents[int.Parse(opt.actionParam)], level + 1);
                    break;
                default:
                    break;
            }
        }


        //SIMPLE
        string GetSimpleDesc(MapEventConfig _event)
        {
            // Works depth first. It writes the event's header lines, actions, options and subevent
            // sids, then each subevent's own text after a dashed separator. A null or already
            // visited event gives an empty string. Unlike the grid, this lists battleResult
            // actions.
            if (_event == null || eventsSidChecked.Contains(_event.sid))
                return string.Empty;

            eventsSidChecked.Add(_event.sid);

            string res = _event.sid + "\n";
            res += _event.status + "\n";
            res += LocKit.Get(_event.text).text + "\n";

            res += "\n\nActions\nAction;Parameters\n";
            for (int i = 0; i < _event.action.Count; i++)
            {
                res += _event.action[i] + ";" + _event.actionParam[i] + "\n";
            }

            res += "\n\nOptions\nText;Reward Text;Option;Parameters;Condition;Condition parameters\n";
            for (int i = 0; i < _event.options.Count; i++)
            {
                res += GetOptiondescription(_event.options[i]) + "\n";
            }

            res += "\n\nSubevents List\n";
            for (int i = 0; i < _event.subEvents.Count; i++)
            {
                res += _event.subEvents[i] + "\n";
            }


            for (int i = 0; i < _event.subEvents.Count; i++)
            {
                res += "\n------------------------\n";
                res += GetSimpleDesc(Configs.MapEvent(_event.subEvents[i]));
            }


            return res;
        }

        string GetOptiondescription(MapEventOption _option)
        {
            string _string = LocKit.Get(_option.text + "_options").text + ";";
            _string += LocKit.Get(_option.text + "_reward").text + ";";
            _string += _option.action + ";" + _option.actionParam + ";";
            _string += _option.condition + ";" + _option.conditionParam + ";";
            // Line breaks inside localized text would split the CSV row, so they become the
            // [nextStr] marker.
            _string = _string.Replace("\n", "[nextStr]");

            return _string;
        }





    }

}
