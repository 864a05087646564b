/*
 * Builds a playable map from a hand-made layout of connected elements. It finds every door-to-door
 * route between the start, the ranked key points and the boss, and chains those legs into whole
 * ways. It then decides how many battles and events each leg holds and which concrete ones. The
 * counts are first spread by length and shared use, then nudged one step at a time until each way
 * lands within delta of battles plus events. Concrete picks are drawn per way from per-way
 * GeneratorInfo state and redrawn until CheckDaWays accepts them, with up to ten full restarts.
 * Legs shared by several ways, or run in both directions between keys of one rank, carry one count
 * and are filled once; finally the boss tile becomes a battle, the layout may be mirrored, battle
 * icons are set and the map is saved.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using Garvador;
using Garvador.Map;

/// <summary>
/// Generate is the only public member; every other method is a private helper reached from it, and
/// all state lives in the element graph and in objects built during one call.
/// </summary>
public static class MapGenerator
{

    /// <summary>
    /// Works on the elements in place, rewriting trigger, triggerValue, plot, flip and x on their
    /// nodeData before saving. It uses the first element marked start and the first marked boss,
    /// and ranks keys by the number in their triggerValue. Each way aims at battles and events
    /// within delta; level + 1 selects the boss battle and level is passed to Save.
    /// </summary>
    public static void Generate(this CAMapGame map, List<CAMapElement> elements, string mapName, int battles, int events, int delta, int level)
    {
        int calcLevel = level + 1;
        // Prefers a boss battle whose level is level + 1; when none matches, any boss battle is
        // taken.
        BattleConfig bossBattle = ArrayUtils.GetRandom(Configs.ListBattles().Where(b => b.type == BattleConfig.BattleType.Boss && b.level == calcLevel));
        if (bossBattle == null)
            bossBattle = ArrayUtils.GetRandom(Configs.ListBattles().Where(b => b.type == BattleConfig.BattleType.Boss));

        CAMapElement start = elements.Find(el => el.nodeData.trigger == "start");
        CAMapElement bossFight = elements.Find(el => el.nodeData.trigger == "boss");
        List<CAMapElement> keyPoints = elements.FindAll(el => el.nodeData.trigger == "key");
        // Elements that already carry some other trigger keep it: they are removed from every
        // leg's tile list further down, so no generated content lands on them.
        List<CAMapElement> eventPoints = elements.FindAll(el =>
            {
                string trigger = el.nodeData.trigger;
                return trigger != string.Empty && trigger != "start" && trigger != "boss" && trigger != "key";
            });
        // Decided now but applied only after all triggers are placed, so generation works on the
        // unmirrored layout.
        bool mirror = UnityEngine.Random.value >= 0.5f;
        // The boss must end the list and the start must open it: ProseedAllDoors searches from
        // every key point except the last, and the leg list built below begins with the start's
        // legs.
        keyPoints.Add(bossFight);
        keyPoints.Insert(0, start);

        // One route search per key point except the boss, indexed by the key point it began at;
        // the boss gets no entry and never starts a leg.
        Dictionary<CAMapElement, MapPath> pathsList = ProseedAllDoors(keyPoints).ToDictionary(key => key.startIndex, _key => _key);

        foreach (var path in pathsList)
        {
            // Drops routes that lead to a key of lower rank, so legs only climb or stay level.
            // Example: from a key with triggerValue 2, routes to keys ranked 1 are removed, while
            // ranks 2 and 3 and the boss (1000 by GetKeyLength) stay.
            int keyLenght = GetKeyLength(path.Key.nodeData);

            path.Value.points.RemoveAll(p => GetKeyLength(p.endIndex.nodeData) < keyLenght);
        }

        // The start is ranked 0 and each other key by its triggerValue, which must parse as an
        // integer here or int.Parse throws; the boss is skipped because it has no entry.
        foreach (var keyPoint in keyPoints)
        {
            if (keyPoint != bossFight)
            {
                if (keyPoint == start)
                    pathsList[keyPoint].keyLength = 0;
                else
                    pathsList[keyPoint].keyLength = int.Parse(keyPoint.nodeData.triggerValue);
            }
        }

        // Directed legs between key points; each one is shared by every way that later passes
        // through it.
        List<StartEndPoint> startEndPaths = new List<StartEndPoint>();

        // Stops before the boss, which has no routes of its own.
        for (int p = 0; p < keyPoints.Count - 1; p++)
        {
            var currentKey = pathsList[keyPoints[p]];
            for (int e = 0; e < currentKey.points.Count; e++)
            {
                var end = currentKey.points[e];
                // A leg already runs the opposite way between the same two keys.
                if (startEndPaths.Any(point => point.startPoint == end.endIndex && point.endPoint == currentKey.startIndex))
                {
                    var current = startEndPaths.Find(point => point.startPoint == end.endIndex && point.endPoint == currentKey.startIndex);
                    // Both keys have the same rank: the new direction is added as its own leg and
                    // the two are linked as twins, so their event counts and flags stay equal
                    // through the StartEndPoint setters.
                    if (current.hopLength == currentKey.keyLength)
                    {
                        startEndPaths.Add(new StartEndPoint()
                        {
                            path = end.path,
                            startPoint = currentKey.startIndex,
                            endPoint = end.endIndex,
                            length = end.length,
                            hopLength = currentKey.keyLength,
                            reversedPath = current
                        });
                        // Links the older leg back to the twin just added.
                        current.reversedPath = startEndPaths[startEndPaths.Count - 1];
                    }
                    else if (current.hopLength > currentKey.keyLength)
                    {
                        current.startPoint = currentKey.startIndex;
                        current.endPoint = end.endIndex;
                        current.length = end.length;
                        current.hopLength = currentKey.keyLength;
                    }
                }   
                else
                {
                    // A leg with the same start and end exists. The new route is skipped only when
                    // its tile sequence matches element for element, so a different route between
                    // the same two keys becomes a leg of its own.
                    if (startEndPaths.Any(point => point.startPoint == currentKey.startIndex && point.endPoint == end.endIndex))
                    {
                        var reversedStartEndPoint = startEndPaths.First(point => point.startPoint == currentKey.startIndex && point.endPoint == end.endIndex);
                        if (reversedStartEndPoint.path.Count == end.path.Count)
                        {
                            bool _return = true;
                            for (int index = 0; index < reversedStartEndPoint.path.Count; index++)
                            {
                                if (reversedStartEndPoint.path[index] != end.path[index])
                                {
                                    _return = false;
                                    break;
                                }
                            }
                            if (_return)
                                continue;
                        }
                    }

                    startEndPaths.Add(new StartEndPoint()
                    {
                        path = end.path,
                        startPoint = currentKey.startIndex,
                        endPoint = end.endIndex,
                        length = end.length,
                        hopLength = currentKey.keyLength
                    });
                }
            }
        }

        // Enumerates every chain of legs that begins with the first recorded leg, which leaves the
        // start when the start reaches any key. Each chain follows legs end to start until a key
        // with no outgoing leg.
        List<List<StartEndPoint>> ways = new List<List<StartEndPoint>>();
        FindWays(ways, new List<StartEndPoint>(), startEndPaths, startEndPaths[0], bossFight);

        // Longest ways first: they receive counts and concrete content before shorter ones, and
        // ways[0] supplies the boss tile at the end.
        ways.Sort((el1, el2) => el2.Count - el1.Count);


        // A leg's weight becomes the number of ways it appears in, counted from 0; SetEvents
        // divides the leg's length by it, so heavily shared legs receive fewer events.
        ways.ForEach(list => list.ForEach(sep => sep.weight ++));

        List<MapEData> bossBattleEnters = new List<MapEData>();

        // For every key point where one leg hands over to the next, records on that key which
        // neighbouring tile is entered from and which is left to. It then notes the tile through
        // which each way enters its final key.
        foreach (var way in ways)
        {
            for (int i = 1; i < way.Count; i++)
            {
                var _start = way[i].startPoint;
                // The tile of the previous leg that has a door to this key; null when that leg has
                // no tiles or none of them touches the key.
                CAMapElement before = way[i - 1].path.Find(p => p.doors.Any(d => d.elementFrom == _start || d.elementTo == _start));
                List<CAMapElement> current = way[i].path;
                CAMapElement after = current.Find(p => p.doors.Any(d => d.elementFrom == _start || d.elementTo == _start));
                // Fallbacks when no adjacent tile was found: the previous leg's key at its other
                // end stands in for before, and this leg's end key stands in for after.
                var plots = new MapElementPlots()
                {
                    fromID = before == null ? way[i - 1].startPoint == _start ? way[i - 1].endPoint.nodeData.id : way[i - 1].startPoint.nodeData.id: before.nodeData.id,
                    toID = after == null ? way[i].endPoint.nodeData.id : after.nodeData.id
                };

                // Adds the pair only once, even when several ways cross the key in the same way.
                if (!_start.nodeData.plot.Contains(plots))
                    _start.nodeData.plot.Add(plots);   
            }

            var _end = way[way.Count - 1];
            // With no tiles on the last leg, its start key is the entry; otherwise the entry is
            // the first tile of that leg with a door to the boss.
            if(_end.path.Count == 0)
                bossBattleEnters.Add(_end.startPoint.nodeData);
            else
                bossBattleEnters.Add(_end.path.FirstOrDefault(p => p.doors.Any(d => d.elementFrom == bossFight || d.elementTo == bossFight)).nodeData);
        }
        {
            // Remaining boss neighbours: doors that are null or lead to an entry tile are dropped,
            // and each other door yields the element on its far side.
            List<MapDoor> _doors = new List<MapDoor>(bossFight.doors);

            _doors.RemoveAll(bd => bd == null ||  bossBattleEnters.Contains(bd.elementFrom.nodeData) || bossBattleEnters.Contains(bd.elementTo.nodeData));

            List<CAMapElement> doors = _doors.Select(door => door.elementFrom == bossFight ? door.elementTo : door.elementFrom).ToList();
            // Adds a plot from every entry to every other neighbour, skipping pairs already
            // present. Example: entries A and B with one other neighbour C give A→C and B→C.
            for (int i = 0; i < doors.Count; i++)
            {
                for (int j = 0; j < bossBattleEnters.Count; j++)
                {
                    if (!bossFight.nodeData.plot.Any(p => p.fromID == bossBattleEnters[j].id && p.toID == doors[i].nodeData.id))
                    {
                        bossFight.nodeData.plot.Add(new MapElementPlots()
                            {
                                fromID = bossBattleEnters[j].id,
                                toID = doors[i].nodeData.id
                            });
                    }
                }
            }
        }

        // From here on each leg's path and length count only free tiles, which caps eventsCount at
        // path.Count in the distribution below.
        foreach (var p in startEndPaths)
        {
            p.path = p.path.Except(eventPoints).ToList();
            p.length = p.path.Count;
        }

        // Target content per way. The keys that end a way's legs also take content, so SetEvents
        // is asked for this total minus the number of legs.
        int totalEventsOnTheWay = events + battles;
        int totalPasses = 0;
        int passes = 0;
        bool restart;
        // One whole attempt: distribute counts, smooth them, then draw concrete content. It reruns
        // while restart is set; totalPasses is shared by both kinds of failure and capped at ten.
        do
        {
            restart = false;
            // Counts must be cleared first, because SetEvents treats a non-zero count as given by
            // an earlier way and only subtracts it.
            ReleaseGeneratedEventsCount(startEndPaths);
            ways.ForEach(list => SetEvents(list, totalEventsOnTheWay - list.Count, delta));

            // badIndicies lists ways that no leg can fix, which FindBadSmoothedWay then ignores;
            // blocked lists legs excluded after they flip back and forth.
            bool needSmoothing = true;
            passes = 0;
            List<StartEndPoint> blocked = new List<StartEndPoint>();
            List<int> badIndicies = new List<int>();
            StartEndPoint lastSmoothedPoint = null;
            bool lastNeedUp = false;
            bool smoothed = false;
            while (needSmoothing)
            {
                bool needUp;
                List<List<StartEndPoint>> upperList, lowerList, normalList;
                // Picks the way farthest outside battles + events ± delta and sorts every way into
                // too high, too low or in range; null means all remaining ways fit.
                List<StartEndPoint> badWay = FindBadSmoothedWay(ways, battles + events, badIndicies, delta, out upperList, out lowerList, out normalList, out needUp);
                needSmoothing = badWay != null;
                if (needSmoothing)
                {
                    // Chooses one leg of that way to move by one, favouring legs whose change
                    // helps the other ways or harms them least.
                    StartEndPoint point = GetMaximumWeightedWay(upperList, lowerList, normalList, blocked, badWay, needUp);
                    // No leg of the bad way can move, so the way is recorded by index and later
                    // passes skip it; CompareLists is needed because badWay is a copy of the list.
                    if (point == null)
                    {
                        badIndicies.Add(ways.FindIndex(w => CompareLists(w, badWay)));
                        badIndicies.Sort();
                    }
                    else if (point == lastSmoothedPoint && needUp != lastNeedUp)
                    {
                        // The same leg was just moved the other way, so it is blocked to stop it
                        // toggling between two ways.
                        blocked.Add(point);
                    }
                    else
                    {
                        // Moves the leg one step; through the twin link the opposite leg changes
                        // too.
                        SmoothEventOnPoint(point, needUp);
                        lastSmoothedPoint = point;
                        lastNeedUp = needUp;
                    }
                }
                else
                {
                    smoothed = true;
                }
                passes++;
                // After 200 passes the loop gives up and the attempt counts as not smoothed.
                if (passes == 200)
                {
                    Debug.LogException(new TimeoutException("smoothing longs very long time"));
                    break;
                }
            }
            Debug.Log("Smoothed passes = " + passes);
            // A failed smoothing restarts the whole attempt until totalPasses reaches ten; after
            // that the unsmoothed counts are used. continue jumps to the while (restart) test.
            if (!smoothed)
            {
                totalPasses++;
                if (totalPasses < 10)
                {
                    Debug.LogWarning("BadSmoothing");
                    restart = true;
                    continue;
                }
            }
            else
            {
                Debug.LogWarning("GoodSmoothing");
            }

            // Total events placed on leg tiles, counting each twin pair once: the member that
            // appears later in startEndPaths is skipped.
            int maxEventsCount = 0;
            foreach(var sep in startEndPaths)
            {
                if(sep.reversedPath != null && startEndPaths.IndexOf(sep.reversedPath) < startEndPaths.IndexOf(sep))
                    continue;
                maxEventsCount += sep.eventsCount;
            }
            // Candidate pools: normal battles grouped by difficulty, event ids, the five special
            // kinds and elite battles.
            var generatedBattles = GenerateBattles(maxEventsCount);
            var generatedEvents = GenerateEvents(Mathf.CeilToInt(maxEventsCount * 0.3f));
            var generatedSpecEvents = GenerateSpecialEvents();
            var specBattles = GenerateSpecialBattles();
            passes = 0;
            // Template state for each way. Clone keeps the pools, targets and delta but resets
            // every list and counter. startEventForSpecEventsGenerator is the history length
            // needed before special events appear; an elite needs one entry more.
            GeneratorInfo generatorInfo = new GeneratorInfo()
            {
                allPrevSettedEvents = new List<KeyValuePair<string, string>>(),
                settedBattles = new List<string>(),
                settedEvents = new List<string>(),
                settedSpecEvents = new List<string>(),
                startEventForSpecEventsGenerator = 4,
                battles = battles,
                battlesCount = 0,
                events = events,
                eventsCount = 0,
                currentDifficulty = 1,
                currentIndex = 0,
                delta = delta,
                generatedBattles = generatedBattles,
                generatedEvents = generatedEvents,
                generatedSpecEvents = generatedSpecEvents,
                generatedSpecBattles = specBattles
            };
            // Draws concrete content until CheckDaWays accepts every way (it returns true on
            // failure); 30 rejected draws count as one failed attempt.
            do
            {
                // Each way gets its own fresh state. The whole list is passed along, so picks for
                // a leg avoid ids already used by other ways that contain that leg.
                List<Path> paths = ways.Select(w =>
                {
                    Path wayPath = new Path()
                    {
                        way = w,
                        _info = generatorInfo.Clone()
                    };
                    wayPath._info.way = w;
                    return wayPath;
                }).ToList();
                // Clears the previous draw: free tiles lose their trigger, every leg end is reset
                // to key and legs are marked not generated, so shared legs are drawn anew by the
                // first way that reaches them.
                ReleaseGenerated(ways);
                // Ways are filled longest first; a later way finds shared legs already filled and
                // only tallies them.
                for (int i = 0; i < ways.Count; i++)
                {
                    SetEventsOnTiles(paths[i]._info, paths);
                }
                passes++;
                // Counts toward the same ten-attempt limit as smoothing failures; once that limit
                // is reached the map keeps its latest draw.
                if (passes >= 30)
                {
                    totalPasses++;
                    if (totalPasses < 10)
                    {
                        restart = true;
                        break;
                    }
                    Debug.LogException(new TimeoutException("generating in tiles longs very long time. Map: " + mapName));
                    break;
                }
            }
            while(CheckDaWays(ways, generatorInfo));
        }
        while (restart);

        Debug.Log("Generating passes: " + passes + ". total passes:" + totalPasses);

        // The end of the longest way's last leg becomes the boss battle; ReleaseGenerated had
        // reset its trigger to key.
        bossFight = ways[0][ways[0].Count - 1].endPoint;
        bossFight.nodeData.trigger = "battle";
        bossFight.nodeData.triggerValue = bossBattle.sid;

        // Elite fights are stored as ordinary battle triggers.
        elements.ForEach(e =>
            {
                if (e.nodeData.trigger == "elite")
                    e.nodeData.trigger = "battle";
            });

        // Mirrors the layout horizontally within a width of 127: x moves to the opposite side and
        // FLIP_X is toggled. For any other rotation, sizeY and FLIP_Y are used instead. Example: x
        // 10 with sizeX 4 becomes x 113.
        if (mirror)
        {
            int mapWidth = 127;
            foreach (var element in elements)
            {
                if (element.nodeData.rotate == MapEData.ROTATE_0 || element.nodeData.rotate == MapEData.ROTATE_180)
                {
                    element.nodeData.flip ^= MapEData.FLIP_X;
                    element.nodeData.x = mapWidth - (element.nodeData.x + Configs.MapElement(element.nodeData.sid).sizeX);
                }
                else
                {
                    element.nodeData.flip ^= MapEData.FLIP_Y;
                    element.nodeData.x = mapWidth - (element.nodeData.x + Configs.MapElement(element.nodeData.sid).sizeY);
                }
            }
        }

        // Every battle tile, the boss included, gets the icon sid of its battle config in
        // additionalData.
        foreach (var e in elements)
        {
            if (e.nodeData.trigger == "battle")
            {
                e.nodeData.additionalData = Configs.Battle(e.nodeData.triggerValue).iconSid;
            }
        }

        // The skin comes from the level entry at the current map index in GameData, not from the
        // level argument.
        map.Save(Configs.Instance().levelsConfig.levelData[GameData.Instance().data.mapIndex].levelSkin, level);
        Debug.Log("Finally generate!");
    }

    /// <summary>
    /// Clears distributed counts before a new attempt; setting eventsCount and alreadyGenerate also
    /// clears the twin.
    /// </summary>
    static void ReleaseGeneratedEventsCount(List<StartEndPoint> paths)
    {
        foreach (var path in paths)
        {
            path.generatedBattles = 0;
            path.eventsCount = 0;
            path.alreadyGenerate = false;
        }
    }

    /// <summary>
    /// Rank of a key point: triggerValue as an integer. If it does not parse, the boss gets 1000 so
    /// it outranks every key, and anything else gets 0.
    /// </summary>
    static int GetKeyLength(MapEData data)
    {
        int keyLenght;
        if (!int.TryParse(data.triggerValue, out keyLenght))
        {
            if (data.trigger == "boss")
                keyLenght = 1000;
            else
                keyLenght = 0;
        }
        return keyLenght;
    }

    /// <summary>
    /// Undoes a draw: free leg tiles lose their trigger and each leg end is set back to key, which
    /// is the mark SetEventsOnTiles looks for before giving a key its own content.
    /// </summary>
    static void ReleaseGenerated(List<List<StartEndPoint>> ways)
    {
        foreach (var way in ways)
        {
            foreach (var start in way)
            {
                foreach (var el in start.path)
                {
                    el.nodeData.trigger = String.Empty;
                }
                start.endPoint.nodeData.trigger = "key";
                start.alreadyGenerate = false;
                start.generatedBattles = 0;
            }
        }
    }

    /// <summary>
    /// Returns true when any way fails, which makes the caller draw again. Each way is tallied from
    /// the triggers on its tiles and leg ends, using fresh state. A way fails when its battles and
    /// events miss the targets by more than delta in total, when it repeats a battle or event id,
    /// or when special kinds are spread too unevenly.
    /// </summary>
    static bool CheckDaWays(List<List<StartEndPoint>> ways, GeneratorInfo _generatorInfo)
    {
        Debug.Log("New pass /***********************************************************/");
        foreach (var way in ways)
        {
            GeneratorInfo info = _generatorInfo.Clone();
            info.way = way;
            bool broken = false;
            way.ForEach(point =>
                {
                    point.path.ForEach(p =>
                        {
                            if (!CalculateForCheck(p.nodeData.trigger, p.nodeData.triggerValue, info))
                                broken = true;
                        });
                    if (broken || !CalculateForCheck(point.endPoint.nodeData.trigger, point.endPoint.nodeData.triggerValue, info))
                        broken = true;
                });
            // Example: targets of 5 battles and 3 events, against counts of 6 and 2, give a miss
            // of 2, which fails when delta is 1.
            int delta = Mathf.Abs(info.battlesCount - info.battles) + Mathf.Abs(info.eventsCount - info.events);
            if (broken || delta > info.delta || info.generatedSpecEvents.Count == 0)
            {
                Debug.Log("pass failed. Delta: " + delta + ". Broken: " + broken);
                return true;
            }

            // Ids placed more than once on the same way; any such id fails the way.
            var settedBattles = info.settedBattles.GroupBy(s => s).Where(w => w.Count() > 1);
            var settedEvents = info.settedEvents.GroupBy(s => s).Where(w => w.Count() > 1);
            // Occurrences per special kind, treasure excluded.
            var settedSpecEvents = info.settedSpecEvents.Where(e => e != "treasure").GroupBy(s => s).Select(c => c.Count());
            int deltaSpecEvent, numberOfSpecEvents;
            // The most and least used kinds may differ by at most ceil(most / 3). Example: altar 3
            // times and grave once give a spread of 2 against an allowance of 1, so the way fails.
            if (settedSpecEvents.Count() > 0)
            {
                deltaSpecEvent = settedSpecEvents.Max() - settedSpecEvents.Min();
                numberOfSpecEvents = Mathf.CeilToInt(settedSpecEvents.Max() / 3f);
            }
            else
            {
                deltaSpecEvent = 0;
                numberOfSpecEvents = 1;
            }
            if (settedBattles.Count() > 0 || settedEvents.Count() > 0 || deltaSpecEvent > numberOfSpecEvents)
            {
                Debug.Log("pass failed. Not all conditions are rigth. At battles: " +  (settedBattles.Any() ? settedBattles.First().Key : "none!!!") + ", at events: " + (settedEvents.Any() ? settedEvents.FirstOrDefault().Key : "none!!!") + ", at specEvents: " + (deltaSpecEvent > 1));
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Gives the end key of the current leg its own content, drawn with keyPoint set and avoiding
    /// ids used by every way that contains this leg.
    /// </summary>
    static void SerEventsOnKeys(GeneratorInfo _generatorInfo, List<Path> linkedPaths)
    {
        StartEndPoint currentPoint = null;

        currentPoint = _generatorInfo.way[_generatorInfo.currentIndex];

        var currenLineOfPaths = linkedPaths.Where(p => p.ContainsPoint(currentPoint)).ToList();

        var @event = GetEvent(_generatorInfo, true, false, currenLineOfPaths);
        currentPoint.endPoint.nodeData.trigger = @event.Key;
        currentPoint.endPoint.nodeData.triggerValue = @event.Value;
    }

    /// <summary>
    /// Tallies one existing trigger into the way's counters and id lists; triggers of any other
    /// kind are ignored. Each recognised trigger is also queued under currentIndex, so
    /// SetEventsOnTiles can move it into the history when the walk passes that leg.
    /// </summary>
    static void CalculateEvents(string trigger, string triggerValue, GeneratorInfo _generatorInfo, int currentIndex)
    {
        if (trigger == "battle")
        {
            _generatorInfo.settedBattles.Add(triggerValue);
            _generatorInfo.battlesCount++;
        }
        else if (trigger == "event")
        {
            _generatorInfo.settedEvents.Add(triggerValue);
            _generatorInfo.eventsCount++;
        }
        else if (trigger == "grave" || trigger == "altar" || trigger == "fountain" || trigger == "sacrifice_altar")
        {
            _generatorInfo.settedSpecEvents.Add(trigger);
            _generatorInfo.eventsCount++;
        }
        else if (trigger == "treasure")
        {
            _generatorInfo.settedSpecEvents.Add(trigger);
            _generatorInfo.eventsCount++;
            _generatorInfo.treasureOnTheWay = true;
        }
        else if (trigger == "elite")
        {
            // Records the trigger itself, not the battle id, in the elite list.
            _generatorInfo.settedSpecBattles.Add(trigger);
            _generatorInfo.battlesCount++;
        }
        else return;

        GeneratorInfo.NextSettedEventInfo info;
        // Entries are appended in the order the legs are walked, so the queue stays sorted by
        // index.
        if (!_generatorInfo.allNextInfo.Any(e => e.index == currentIndex))
        {
            info = new GeneratorInfo.NextSettedEventInfo()
                {
                    index = currentIndex,
                    events = new List<KeyValuePair<string, string>>()
                };
            _generatorInfo.allNextInfo.Add(info);
        }
        else
        {
            info = _generatorInfo.allNextInfo.Find(e => e.index == currentIndex);
        }
        info.events.Add(new KeyValuePair<string, string>(trigger, triggerValue));
    }

    /// <summary>
    /// Tallies everything under index 0 for CheckDaWays; the result is always true.
    /// </summary>
    static bool CalculateForCheck(string trigger, string triggerValue, GeneratorInfo _info)
    {
        CalculateEvents(trigger, triggerValue, _info, 0);

        return true;
    }

    /// <summary>
    /// Fills one way leg by leg. It first tallies everything already on the way, placed by other
    /// ways or on key points, so counters and exclusions include it. It then walks the legs in
    /// order, drawing content for legs not yet generated and for keys still marked key, and moves
    /// each leg's queued triggers into the history once the walk reaches it.
    /// </summary>
    static void SetEventsOnTiles(GeneratorInfo _generatorInfo,List<Path> paths)
    {
        int index = 0;
        _generatorInfo.way.ForEach(l =>
            {
                l.path.ForEach(p => CalculateEvents(p.nodeData.trigger, p.nodeData.triggerValue, _generatorInfo, index));
                CalculateEvents(l.endPoint.nodeData.trigger, l.endPoint.nodeData.triggerValue, _generatorInfo, index);
                index++;
            });
        for (int i = 0; i < _generatorInfo.way.Count; i++)
        {
            var current = _generatorInfo.way[i];
            if(current.eventsCount > 0)
            {
                var path = current.path.ToList();

                if (!current.alreadyGenerate)
                {
                    // Ways that share this leg; their picks are excluded from this leg's draws.
                    var guaranteedLines = paths.Where(p => p.ContainsPoint(current)).ToList();
                    
                    // Keeps exactly eventsCount tiles by removing random ones, and the survivors
                    // stay in their order along the leg. Example: 5 tiles with eventsCount 2 lose
                    // 3 random tiles.
                    while (path.Count > current.eventsCount)
                        path.RemoveAt(UnityEngine.Random.Range(0, path.Count));

                    
                    // The last kept tile is drawn with lastOne set.
                    for (int j = 0; j < path.Count; j++)
                    {
                        var @event = GetEvent(_generatorInfo, false, j == path.Count - 1, guaranteedLines);
                        path[j].nodeData.trigger = @event.Key;
                        path[j].nodeData.triggerValue = @event.Value;
                    }

                    // Also marks the twin, so the opposite direction is not drawn again.
                    current.alreadyGenerate = true;
                }
            }

            // Queued triggers of this leg join the history after its new content, and each of
            // their battles raises the difficulty by one.
            if (_generatorInfo.allNextInfo.Count > 0 && _generatorInfo.allNextInfo[0].index == i)
            {
                var next = _generatorInfo.allNextInfo[0];
                _generatorInfo.allPrevSettedEvents.AddRange(next.events);
                _generatorInfo.currentDifficulty += next.events.Count(e => e.Key == "battle");
                _generatorInfo.allNextInfo.RemoveAt(0);
            }

            // The final leg's end is left alone, because it becomes the boss.
            if (i < _generatorInfo.way.Count - 1 && current.endPoint.nodeData.trigger == "key")
            {
                SerEventsOnKeys(_generatorInfo, paths);
            }

            // currentIndex tracks the leg being filled for GetEvent's look-ahead.
            _generatorInfo.currentIndex++;
        }
    }

    /// <summary>
    /// Decides between an event and a battle for one tile, appends the pick to the history and
    /// returns it as (trigger, id). Runs of three of one kind are broken, the remaining quotas
    /// steer the odds, and an exhausted quota forces the other kind.
    /// </summary>
    static KeyValuePair<string, string> GetEvent(GeneratorInfo _generatorInfo, bool keyPoint, bool lastOne, List<Path> linkedPaths)
    {

        // Cleared when nothing has been placed yet, so the first pick on a way is a battle unless
        // a quota is already used up.
        bool generateEvents = true;
        bool needEvent = false; //Был ли уже сегодня ивент
        bool showEmptyEvent = true; //Показывать ли событие-пустышку
        int battlesRemained = _generatorInfo.battles - _generatorInfo.battlesCount;
        int eventsRemained = _generatorInfo.events - _generatorInfo.eventsCount;

        string lastSettedType = _generatorInfo.allPrevSettedEvents.LastOrDefault().Key;

        int sequenceCounter = 0;
        string sequenceType = string.Empty;

        if (!ArrayUtils.IsNullOrEmpty(lastSettedType))
        {
            // Measures the run of same-kind entries at the end of the history; special events
            // count as events and elites as battles.
            if (CompareEventType(lastSettedType, "event") || CompareEventType(lastSettedType, "battle"))
            {
                sequenceCounter = 1;
                sequenceType = lastSettedType;

                // A plain event just before means any next event must be special, and it is
                // allowed only once the history is long enough.
                if (lastSettedType == "event")
                    needEvent = true;

                while (_generatorInfo.allPrevSettedEvents.Count > sequenceCounter)
                {
                    string type = _generatorInfo.allPrevSettedEvents[_generatorInfo.allPrevSettedEvents.Count - sequenceCounter - 1].Key;
                    if (CompareEventType(sequenceType, type))
                        sequenceCounter++;
                    else
                        break;
                }
            }
        }
        else generateEvents = false;
        // A run of three events forbids another event; a run of three battles forces an event.
        if (sequenceCounter >= 3)
        {
            if (CompareEventType(sequenceType, "event"))
            {
                generateEvents = false;
            }
            else
            {
                showEmptyEvent = false;
            }
        }

        // For a key point or a leg's last tile, the run may continue into queued triggers: index
        // currentIndex + 1 for a key, currentIndex for a last tile.
        if (keyPoint || lastOne)
        {
            int nextIndex;
            if (keyPoint)
            {
                nextIndex = _generatorInfo.currentIndex + 1;
            }
            else
            {
                nextIndex = _generatorInfo.currentIndex;
            }

            // The queued entry is used only when it is found past the head of the queue. A
            // different kind starts a new run at zero, and up to three matching triggers are
            // counted across consecutive entries.
            int aId = _generatorInfo.allNextInfo.FindIndex(a => a.index == nextIndex);
            if (aId > 0)
            {
                var list = _generatorInfo.allNextInfo[aId].events;
                if (!CompareEventType(list[0].Key, sequenceType))
                {
                    sequenceType = list[0].Key;
                    sequenceCounter = 0;
                }
                if (list[0].Key == "event")
                    needEvent = true;
                for (int i = 0; sequenceCounter < 3; )
                {
                    if (CompareEventType(list[i].Key, sequenceType))
                    {
                        sequenceCounter++;
                        i++;
                        if (list.Count == i)
                        {
                            if (++aId < _generatorInfo.allNextInfo.Count)
                            {
                                list = _generatorInfo.allNextInfo[aId].events;
                                i = 0;
                            }
                            else break;
                        }
                    }
                    else break;
                }
            }

            if (sequenceCounter >= 3)
            {
                if (CompareEventType(sequenceType, "event"))
                {
                    generateEvents = false;
                }
                else
                {
                    showEmptyEvent = false;
                }
            }
        }

        // If both flags were cleared, the two rules cancel and the choice is left to chance.
        if (!showEmptyEvent && !generateEvents)
        {
            generateEvents = showEmptyEvent = true;
        }

        bool showEvent = false;

        #region ShowEvent calcualte

        bool lastRemainedWithoutGeneration = false;
        // Once either quota is used up the choice is forced: the kind with quota left wins. With
        // both used up, the less overdrawn kind wins and a tie is a coin flip; the run rules are
        // then skipped.
        if (battlesRemained <= 0 && eventsRemained <= 0)
        {
            if (battlesRemained > eventsRemained)
                showEvent = false;
            else if (battlesRemained < eventsRemained)
                showEvent = true;
            else showEvent = UnityEngine.Random.value > 0.5f;
            lastRemainedWithoutGeneration = true;
        }
        else if (battlesRemained <= 0)
        {
            lastRemainedWithoutGeneration = true;
            showEvent = true;
        }
        else if (eventsRemained <= 0)
        {
            lastRemainedWithoutGeneration = true;
            showEvent = false;
        }

        if (lastRemainedWithoutGeneration)
        {


            if (showEvent)
            {
                // An event still needs more than four history entries after a plain event;
                // otherwise a battle is placed.
                if (!needEvent || _generatorInfo.allPrevSettedEvents.Count > 4)
                {
                    var @event = GetConcreteEvent(_generatorInfo, needEvent, linkedPaths);
                    _generatorInfo.allPrevSettedEvents.Add(@event);
                    return @event;
                }
            }

            var bevent = GetBattle(_generatorInfo, linkedPaths);
            _generatorInfo.allPrevSettedEvents.Add(bevent);
            return bevent;
        }

  
        // Otherwise a forced kind wins. With no rule in force, an event is chosen with probability
        // eventsRemained / (battles + events remaining), lowered by 0.1 after an event and raised
        // by 0.1 after a battle. Example: 3 events and 5 battles left after a battle give 3/8 +
        // 0.1 = 0.475.
        if (!showEmptyEvent)
            showEvent = true; 
        else if (!generateEvents)
            showEvent = false;
        else
        {
            float delta = 0;
            if (CompareEventType("event", lastSettedType))
            {
                delta -= 0.1f;
            }
            else
            {
                delta += 0.1f;
            }

            if (showEvent || lastOne)
            {
                if (lastSettedType != _generatorInfo.allPrevSettedEvents[_generatorInfo.allPrevSettedEvents.Count - 1].Key)
                {
                    string newLastType = _generatorInfo.allPrevSettedEvents[_generatorInfo.allPrevSettedEvents.Count - 1].Key;
                    if (CompareEventType("event", newLastType))
                    {
                        delta -= 0.1f;
                    }
                    else
                    {
                        delta += 0.1f;
                    }
                }
            }

            float v = UnityEngine.Random.value;
            showEvent = v < ((float)eventsRemained / (battlesRemained + eventsRemained)) + delta;
        }
        if (showEvent)
        {
            // After a plain event, another event needs at least four history entries; otherwise a
            // battle is placed instead.
            if (!needEvent || _generatorInfo.allPrevSettedEvents.Count >= 4)
            {
                var @event = GetConcreteEvent(_generatorInfo, needEvent, linkedPaths);
                _generatorInfo.allPrevSettedEvents.Add(@event);
                return @event;
            }
        }
        var evente = GetBattle(_generatorInfo, linkedPaths);
        _generatorInfo.allPrevSettedEvents.Add(evente);
        return evente;
        #endregion

    }

    /// <summary>
    /// Draws a concrete event. onlySpec forces a special kind; otherwise special kinds begin once
    /// the history reaches startEventForSpecEventsGenerator entries. From then on a special kind
    /// wins with probability 1 - special / (special + plain) used on this way, with an elite
    /// counting as special. Example: 1 special and 3 plain give 0.75. eventsCount rises for either
    /// kind.
    /// </summary>
    static KeyValuePair<string, string> GetConcreteEvent(GeneratorInfo _generatorInfo, bool onlySpec, List<Path> linkedPaths)
    {
        int settedSpecEvents = _generatorInfo.settedSpecEvents.Count;
        if (_generatorInfo.eliteOnTheWay)
            settedSpecEvents++;
        int settedEvents = _generatorInfo.settedEvents.Count;
        bool specialStart = _generatorInfo.allPrevSettedEvents.Count >= _generatorInfo.startEventForSpecEventsGenerator;

        bool specEvent = true;
        if (onlySpec)
            specEvent = true;
        else
        {
            if (!specialStart)
                specEvent = false;
            else
            {
                int summary = settedSpecEvents + settedEvents;
                if (summary > 0)
                    specEvent = UnityEngine.Random.value >= (float)settedSpecEvents / summary;
                else specEvent = UnityEngine.Random.value >= 0.5f;
            }
        }

        _generatorInfo.eventsCount++;
        if (specEvent)
        {
            string key;
            do
            {
                // Exclusions are the special kinds used on this way and on every way sharing the
                // leg; treasure is handled separately.
                var currentPossibleSpecEvents = _generatorInfo.settedSpecEvents.ToList();
                foreach (var p in linkedPaths)
                {
                    currentPossibleSpecEvents.AddRange(p._info.settedSpecEvents);
                }
                currentPossibleSpecEvents.RemoveAll(s => s == "treasure");
                if (currentPossibleSpecEvents.Count != 0)
                {
                    // Groups the used kinds by how often they occur and sorts those groups by how
                    // many kinds each holds. One random kind from the smallest group is taken off
                    // the exclusions, so it may be drawn again.
                    var removingEventsGourped = currentPossibleSpecEvents.GroupBy(e => e).GroupBy(g => g.Count()).ToList();
                    removingEventsGourped.Sort((g1, g2) => g1.Count() - g2.Count());
                    var revent = ArrayUtils.GetRandom(removingEventsGourped.First()).Key;
                    currentPossibleSpecEvents.RemoveAll(e => e == revent);
                }

                // Once a treasure stands on this way or on a sharing way, the draw repeats until
                // it is not treasure; without one, the first draw stands.
                if (_generatorInfo.treasureOnTheWay || linkedPaths.Any(p => p._info.treasureOnTheWay))
                    _generatorInfo.settedSpecEvents.Add("treasure");
                
                key = ArrayUtils.GetRandomExcept(_generatorInfo.generatedSpecEvents, currentPossibleSpecEvents, false);
                if (!_generatorInfo.treasureOnTheWay)
                    if (!linkedPaths.Any(p => p._info.treasureOnTheWay))
                        break;
            }
            while (key == "treasure");
            _generatorInfo.settedSpecEvents.Add(key);
            if (key == "treasure")
                _generatorInfo.treasureOnTheWay = true;

            return new KeyValuePair<string, string>(key, string.Empty);
        }
        else
        {
            // Plain event ids already used on this way or on any sharing way are excluded.
            var currentPossibleEvents = _generatorInfo.settedEvents.ToList();
            foreach (var p in linkedPaths)
            {
                currentPossibleEvents.AddRange(p._info.settedEvents);
            }
            KeyValuePair<string, string> @event = new KeyValuePair<string, string>("event", 
                ArrayUtils.GetRandomExcept(_generatorInfo.generatedEvents, currentPossibleEvents, false));
            _generatorInfo.settedEvents.Add(@event.Value);
            return @event;
        }
    }

    /// <summary>
    /// Draws a battle id. After at least startEventForSpecEventsGenerator + 1 history entries, a
    /// way without an elite gets one with chance 1 / battles. Otherwise a normal battle comes from
    /// the current difficulty bucket, searching upward and then downward for one not yet used on
    /// this or a sharing way.
    /// </summary>
    static KeyValuePair<string, string> GetBattle(GeneratorInfo _generatorInfo, List<Path> linkedPaths)
    {
        bool isElite = false;
        if (_generatorInfo.allPrevSettedEvents.Count >= _generatorInfo.startEventForSpecEventsGenerator + 1 && !_generatorInfo.eliteOnTheWay)
        {
            float randVal = UnityEngine.Random.value;
            float val = 1f / _generatorInfo.battles;
            if (val > randVal)
                isElite = true;
        }
        if (isElite)
        {
            var ebattle = new KeyValuePair<string, string>("elite", 
                ArrayUtils.GetRandomExcept(_generatorInfo.generatedSpecBattles, _generatorInfo.settedSpecBattles, false));
            _generatorInfo.settedSpecBattles.Add(ebattle.Value);
            _generatorInfo.battlesCount++;
            // An elite also raises the difficulty and blocks further elites on this way.
            _generatorInfo.currentDifficulty++;
            _generatorInfo.eliteOnTheWay = true;
            return ebattle;
        }
        // Requires at least one difficulty bucket; on an empty table Max throws.
        int maxDifficulty = _generatorInfo.generatedBattles.Max(b => b.Key);
        _generatorInfo.currentDifficulty = Mathf.Clamp(_generatorInfo.currentDifficulty, 1, maxDifficulty);
        KeyValuePair<string, string> battle;
        // The search goes up first while below the top difficulty.
        bool isUp = _generatorInfo.currentDifficulty < maxDifficulty;
        var allSettedBattles = _generatorInfo.settedBattles.ToList();
        foreach (var p in linkedPaths)
        {
            allSettedBattles.AddRange(p._info.settedBattles);
        }
        do
        {
            bool exist = _generatorInfo.generatedBattles.ContainsKey(_generatorInfo.currentDifficulty) && (_generatorInfo.generatedBattles[_generatorInfo.currentDifficulty].Any(b => !allSettedBattles.Any(_b => _b == b)));
            // Example: buckets 1 to 3, all used up, starting at 2: the search tries 3, turns, then
            // tries 2, 1 and 0, and the next step throws OverflowException.
            while (!exist)
            {
                if (isUp)
                {
                    if (_generatorInfo.currentDifficulty < maxDifficulty)
                        _generatorInfo.currentDifficulty++;
                    else isUp = false;
                }
                else
                    if (_generatorInfo.currentDifficulty != 0)
                        _generatorInfo.currentDifficulty--;
                    else throw new OverflowException("There is no enought battles!");
                exist = _generatorInfo.generatedBattles.ContainsKey(_generatorInfo.currentDifficulty) && (_generatorInfo.generatedBattles[_generatorInfo.currentDifficulty].Any(b => !allSettedBattles.Any(_b => _b == b)));
            }
            var btls = _generatorInfo.generatedBattles[_generatorInfo.currentDifficulty];
            battle = new KeyValuePair<string, string>("battle", ArrayUtils.GetRandomExcept(btls, allSettedBattles, true));
        }
        while (ArrayUtils.IsNullOrEmpty(battle.Value));
        _generatorInfo.settedBattles.Add(battle.Value);
        _generatorInfo.battlesCount++;
        // Each normal battle makes the next one a step harder; Clamp on the next call keeps the
        // value within 1 and the maximum.
        _generatorInfo.currentDifficulty++;
        return battle;
    }

    /// <summary>
    /// True when both types belong to the same kind: plain and special events form one kind, battle
    /// and elite the other. An unknown first type matches nothing.
    /// </summary>
    static bool CompareEventType(string type1, string type2)
    {
        switch (type1)
        {
            case "event":
            case "grave":
            case "treasure":
            case "altar":
            case "fountain":
            case "sacrifice_altar":
                return type2 == "event" || type2 == "grave" || type2 == "treasure" || type2 == "altar" || type2 == "fountain" || type2 == "sacrifice_altar";           
            case "battle":
            case "elite":
                return type2 == "battle" || type2 == "elite";
        }
        return false;
    }

    /// <summary>
    /// Hands out count slots over a way's legs that have free tiles. Legs that already hold a count
    /// keep it and reduce count. The rest start at metric length / weight, and each slot goes to
    /// the highest metric, ties broken by coin flip. The winner's metric then drops by the starting
    /// sum / the slots left, and a full leg leaves. Example: lengths 4 and 2, weights 1 and 2, 3
    /// slots: metrics 4 and 1, sum 5; leg one wins at 4 and 2.33, leg two takes the last slot.
    /// </summary>
    static int SetEvents(List<StartEndPoint> paths, int count, int delta)
    {
        List<KeyValuePair<StartEndPoint, float>> availblePaths = new List<KeyValuePair<StartEndPoint, float>>();
        float sum = 0;
        int currentLength = 0;
        for (int i = 0; i < paths.Count; i++)
        {
            if (paths[i].path.Count > 0)
            {
                if (paths[i].eventsCount != 0)
                {
                    count -= paths[i].eventsCount;
                    continue;
                }
                float currentMetric = (float)paths[i].length / paths[i].weight;
                availblePaths.Add(new KeyValuePair<StartEndPoint, float>(paths[i], currentMetric));
                sum += currentMetric;
            }
        }
        for (; count > 0; count--)
        {
            if (availblePaths.Count == 0)
                break;
            float currentMetric = -1000;
            int index = 0;
            StartEndPoint _path = null;
            for (int j = 0; j < availblePaths.Count; j++)
            {
                if (availblePaths[j].Value > currentMetric)
                {
                    _path = availblePaths[j].Key;
                    currentMetric = availblePaths[j].Value;
                    index = j;
                }
                else if (availblePaths[j].Value == currentMetric)
                {
                    if (UnityEngine.Random.value > 0.5f)
                    {
                        _path = availblePaths[j].Key;
                        currentMetric = availblePaths[j].Value;
                        index = j;
                    }
                }
            }
            _path.eventsCount ++;
            if (_path.path.Count == _path.eventsCount)
            {
                availblePaths.RemoveAt(index);
            }
            else
            {
                availblePaths[index] = new KeyValuePair<StartEndPoint, float>(_path, currentMetric -  sum / count);
            }
        }
        return currentLength;
    }

    /// <summary>
    /// Equal when both lists have the same length and hold the same leg objects at each position.
    /// </summary>
    static bool CompareLists(List<StartEndPoint> first, List<StartEndPoint> second)
    {
        if (first.Count != second.Count)
            return false;
        for (int i = 0; i < first.Count; i++)
        {
            if (first[i] != second[i])
                return false;
        }
        return true;
    }

    /// <summary>
    /// Skips ways listed in badIndicies, which are sorted ascending, so each removal shifts later
    /// indices by one. A way's total is its leg counts plus its legs minus one. Example with count
    /// 10 and delta 2: a way of 6 misses by 2 below and one of 13 by 1 above, so the first is
    /// returned with needUp true. Ties are broken by coin flip.
    /// </summary>
    static List<StartEndPoint> FindBadSmoothedWay(List<List<StartEndPoint>> orig, int count, List<int> badIndicies, int delta
        , out List<List<StartEndPoint>> upperList, out List<List<StartEndPoint>> lowerList, out List<List<StartEndPoint>> normalList, out bool needUp)
    {
        List<List<StartEndPoint>> clearOrig = orig.ToList();
        for (int i = 0; i < badIndicies.Count; i++)
        {
            clearOrig.RemoveAt(badIndicies[i] - i);
        }


        upperList = new List<List<StartEndPoint>>();
        lowerList = new List<List<StartEndPoint>>();
        normalList = new List<List<StartEndPoint>>();
        int minD = 0;
        List<StartEndPoint> minS = null;
        foreach (var way in clearOrig)
        {
            int wayEventsCount = way.Sum(p => p.eventsCount) + way.Count - 1;
            if (wayEventsCount + delta < count)
            {
                lowerList.Add(way);
                int d = ((wayEventsCount + delta) - count);
                if (-d > Mathf.Abs(minD) || (-d == Mathf.Abs(minD) && UnityEngine.Random.value >= 0.5f))
                {
                    minD = d;
                    minS = way;
                }

            }
            else if (wayEventsCount - delta > count)
            {
                upperList.Add(way);
                int d = (wayEventsCount - delta) - count;
                if (d > Mathf.Abs(minD) || (d == Mathf.Abs(minD) && UnityEngine.Random.value >= 0.5f))
                {
                    minD = d;
                    minS = way;
                }
            }
            else 
            {
                normalList.Add(way);
            }
        }
        // Returns a copy of the list, so callers match it against ways through CompareLists.
        if(minS != null)
            minS = minS.ToList();
        needUp = minD < 0;
        return minS;
    }

    /// <summary>
    /// Scores each leg of the bad way that can still move (not full when adding, not empty when
    /// removing), starting at 0. Each use in a too-high way adds one, each use in a too-low way
    /// subtracts one, and each use in an in-range way adds one when adding and subtracts one when
    /// removing. Uses of a twin count for the leg. The lowest score wins when adding and the
    /// highest when removing; null when no leg remains.
    /// </summary>
    static StartEndPoint GetMaximumWeightedWay(List<List<StartEndPoint>> upperList, List<List<StartEndPoint>> lowerList, List<List<StartEndPoint>> normalList, List<StartEndPoint> blocked, List<StartEndPoint> points, bool needUp)
    {
        points = points.ToList();
        points.RemoveAll(p => needUp ? p.eventsCount == p.path.Count : p.eventsCount == 0);
        Dictionary<StartEndPoint, int> values = points.ToDictionary(p => p, p => 0);
        foreach (var way in upperList)
        {
            foreach (var point in way)
            {
                // Uses on full legs of too-high ways are not counted; in the other two lists, uses
                // on empty legs are skipped.
                if(point.eventsCount == point.path.Count)
                    continue;
                
                if(values.ContainsKey(point))
                    values[point]++;   
                else if(point.reversedPath != null && values.ContainsKey(point.reversedPath))
                    values[point.reversedPath]++;              
            }
        }
        foreach (var way in lowerList)
        {
            foreach (var point in way)
            {
                if(point.eventsCount == 0)
                    continue;
                if(values.ContainsKey(point))
                    values[point]--;
                else if(point.reversedPath != null && values.ContainsKey(point.reversedPath))
                    values[point.reversedPath]--; 

            }
        }
        int dd = needUp ? 1 : -1;
        foreach (var way in normalList)
        {
            foreach (var point in way)
            {
                if(point.eventsCount == 0)
                    continue;
                if(values.ContainsKey(point))
                    values[point] += dd;
                else if(point.reversedPath != null && values.ContainsKey(point.reversedPath))
                    values[point.reversedPath] += dd; 
            }
        }

        // Blocked legs drop out before the choice.
        for (int i = 0; i < blocked.Count; i++)
            values.Remove(blocked[i]);
        StartEndPoint _path = null;
        int _value = 0;
        if (needUp)
        {
            _value = 1000;
            foreach (var dict in values)
            {
                if (dict.Value < _value || (dict.Value == _value && UnityEngine.Random.value > 0.5f))
                {
                    _path = dict.Key;
                    _value = dict.Value;
                }
            }
        }
        else
        {
            _value = -1000;
            foreach (var dict in values)
            {
                if (dict.Value > _value || (dict.Value == _value && UnityEngine.Random.value > 0.5f))
                {
                    _path = dict.Key;
                    _value = dict.Value;
                }
            }
        }
        return _path;
    }

    static void SmoothEventOnPoint(StartEndPoint point, bool needUp)
    {
        // The eventsCount setter carries the change to the twin.
        point.eventsCount += needUp ? 1 : -1;
    }

    /// <summary>
    /// Depth-first: each branch copies the chain so far, and a chain is stored once its last leg
    /// ends at a key with no outgoing legs.
    /// </summary>
    static void FindWays(List<List<StartEndPoint>> res, List<StartEndPoint> currentWay, List<StartEndPoint> paths, StartEndPoint curPath, CAMapElement endElement)
    {
        currentWay.Add(curPath);
        
        List<StartEndPoint> currentPaths = paths.FindAll(m => m.startPoint == curPath.endPoint);
        if (currentPaths.Count == 0)
        {
            res.Add(currentWay);
        }
        else
        {
            for (int i = 0; i < currentPaths.Count; i++)
            {
                // A leg back to a key point already on the chain is not taken, so loops between
                // key points of one rank end the search instead of running forever.
                if (!currentWay.Exists(w => w.startPoint == currentPaths[i].endPoint))
                    FindWays(res, new List<StartEndPoint>(currentWay), paths, currentPaths[i], endElement);
            }
        }
    }

    /// <summary>
    /// Runs a door search from every key point except the last; each result lists every route found
    /// to another key point.
    /// </summary>
    static List<MapPath> ProseedAllDoors(List<CAMapElement> keyPoints)
    {
        List<MapPath> paths = new List<MapPath>();
        for (int i = 0; i < keyPoints.Count - 1; i++)
        {
            MapPath mapPath = new MapPath() { startIndex = keyPoints[i] };
            mapPath.points = new List<EndPoint>();
            ProceedNextDoor(keyPoints[i], new List<CAMapElement>(), mapPath, -1);
            paths.Add(mapPath);
        }
        paths[0].keyLength = 0;
        return paths;
    }

    /// <summary>
    /// Depth-first walk over doors. currentStep starts at -1, so the starting key is passed through
    /// instead of ending the walk. Any later key, boss or start element ends the branch and is
    /// recorded with the tiles in between, which are path minus its first element (the starting
    /// key); length is the number of those tiles. Each branch gets its own copy of path, so every
    /// simple route is found, not only the shortest.
    /// </summary>
    static void ProceedNextDoor(CAMapElement element, List<CAMapElement> path, MapPath list, int currentStep)
    {
        // Guards deep recursion: a walk 1000 steps deep throws.
        if (currentStep >= 1000)
            throw new TimeoutException("proceeding for doors is overseed");

        if (element.nodeData.trigger == "key" || element.nodeData.trigger == "boss" || element.nodeData.trigger == "start")
        {
            if (currentStep != -1)
            {
                path.RemoveAt(0);
                list.points.Add(new EndPoint()
                {
                    path = path,
                    endIndex = element,
                    length = currentStep
                });
                return;
            }
        }
        path.Add(element);
        List<CAMapElement> nextElements = new List<CAMapElement>();
        // For each door, takes the side not yet on the path; a door with both sides on the path
        // adds nothing.
        foreach (var door in element.doors)
        {
            if (!path.Contains(door.elementFrom) && door.elementFrom != null)
                nextElements.Add(door.elementFrom);
            else if (!path.Contains(door.elementTo) && door.elementTo != null)
                nextElements.Add(door.elementTo);
        }
        foreach (var next in nextElements)
        {
            ProceedNextDoor(next, path.ToList(), list, currentStep + 1);
        }
    }

    /// <summary>
    /// Result of one door search: the key it started at, the routes found and that key's rank,
    /// which stays -1 until it is set.
    /// </summary>
    private class MapPath
    {
        public CAMapElement startIndex;
        public List<EndPoint> points;
        public int keyLength = -1;
    }

    /// <summary>
    /// One route to another key: the tiles strictly between the two keys, the key reached and the
    /// tile count at discovery.
    /// </summary>
    private class EndPoint
    {
        public List<CAMapElement> path;
        public CAMapElement endIndex;
        public int length;
    }

    /// <summary>
    /// Per-way drawing state: the way and the leg being filled, the history of placed (trigger, id)
    /// pairs, queued triggers by leg and ids used on this way. It also holds the shared candidate
    /// pools, the difficulty, counters against the battles and events targets, and flags for an
    /// elite or treasure already on the way.
    /// </summary>
    private class GeneratorInfo
    {
        public List<StartEndPoint> way;
        public int currentIndex;
        public List<KeyValuePair<string, string>> allPrevSettedEvents;
        public List<NextSettedEventInfo> allNextInfo;
        public List<string> settedBattles;
        public List<string> settedEvents;
        public List<string> settedSpecEvents, settedSpecBattles;
        public Dictionary<int, List<string>> generatedBattles;
        public List<string> generatedEvents;
        public List<string> generatedSpecEvents;
        public List<string> generatedSpecBattles;
        public int currentDifficulty;
        public int battlesCount;
        public int battles;
        public int eventsCount;
        public int events;
        public int delta;
        public bool eliteOnTheWay, treasureOnTheWay;
        public int startEventForSpecEventsGenerator;

        /// <summary>
        /// Shallow copy that shares the pools, targets, delta and way with the original but gets
        /// new empty lists, zero counters, difficulty 1 and cleared flags, so each way and each
        /// check starts clean.
        /// </summary>
        public GeneratorInfo Clone()
        {
            GeneratorInfo _new = MemberwiseClone() as GeneratorInfo;
            _new.settedBattles = new List<string>();
            _new.settedEvents = new List<string>();
            _new.settedEvents = new List<string>();
            _new.settedSpecEvents = new List<string>();
            _new.allNextInfo = new List<NextSettedEventInfo>();
            _new.allPrevSettedEvents = new List<KeyValuePair<string, string>>();
            _new.currentIndex = 0;
            _new.battlesCount = 0;
            _new.eventsCount = 0;
            _new.currentDifficulty = 1;
            _new.settedSpecBattles = new List<string>();
            _new.eliteOnTheWay = false;
            _new.treasureOnTheWay = false;
            return _new;
        }


        /// <summary>
        /// Triggers found on one leg, keyed by leg index, waiting to enter the history.
        /// </summary>
        public class NextSettedEventInfo
        {
            public int index;
            public List<KeyValuePair<string, string>> events;
        }
    }

    /// <summary>
    /// A directed leg: the free tiles between two keys, the rank of its start key (hopLength), how
    /// many ways use it (weight) and how many tiles get content. A twin linked through reversedPath
    /// is the same route run the other way.
    /// </summary>
    private class StartEndPoint
    {
        public List<CAMapElement> path;
        public CAMapElement startPoint;
        public CAMapElement endPoint;
        public StartEndPoint reversedPath;
        public int length;
        public int hopLength;
        public int weight;

        private int _eventsCount;
        /// <summary>
        /// Writes the twin's backing field directly, so the twin's own setter does not echo back.
        /// </summary>
        public int eventsCount { get { return _eventsCount; } set { if (reversedPath != null) reversedPath._eventsCount = value; _eventsCount = value; } }

        private bool _canGenerated;
        public bool canGenerated { get { return _canGenerated; } set { _canGenerated = value; if (reversedPath != null) reversedPath._canGenerated = value; } }
        
        private bool _alreadyGenerate;
        public bool alreadyGenerate { get { return _alreadyGenerate; } set { _alreadyGenerate = value; if (reversedPath != null) reversedPath._alreadyGenerate = value; } }
        public int generatedBattles;
    }

    /// <summary>
    /// One way together with its drawing state, used to find the ways that share a leg.
    /// </summary>
    private class Path
    {
        public List<StartEndPoint> way;
        public GeneratorInfo _info;

        public bool ContainsPoint(StartEndPoint point)
        {
            // Legs are compared by reference.
            return way.Any(p => point == p);
        }
    }

    /// <summary>
    /// Normal battles of level mapIndex + 1, grouped by difficulty; logs an error when there are
    /// none.
    /// </summary>
    static Dictionary<int, List<string>> GenerateBattles(int count)
    {
        int level = GameData.Instance().data.mapIndex + 1;
        Dictionary<int, List<string>> battles = new Dictionary<int, List<string>>();
        IEnumerable<BattleConfig> allBattles = Configs.ListBattles().Where(bc => bc.level == level && bc.type == BattleConfig.BattleType.Normal);
        foreach (var battle in allBattles)
        {
            if (!battles.ContainsKey(battle.difficulty))
                battles.Add(battle.difficulty, new List<string>());
            battles[battle.difficulty].Add(battle.sid);
        }
        if (!battles.Any())
        {
            Debug.LogError("Not found any battle for this level!!!");
        }
        return battles;
    }

    /// <summary>
    /// Non-archived events whose level equals mapIndex, minus tut1.
    /// </summary>
    static List<string> GenerateEvents(int count)
    {
        int level = GameData.Instance().data.mapIndex;
        var lists = Configs.ListEvents().Where(b => b.status != MapEventConfig.MapEventStatus.Archived && b.level == level ).Select(b => b.sid).ToList();
        lists.RemoveAll(ev => ev == "tut1");
        return lists;
    }

    /// <summary>
    /// The fixed special kinds; CalculateEvents recognises the same names.
    /// </summary>
    static List<string> GenerateSpecialEvents()
    {
        return new List<string>()
            {
                "altar",
                "treasure",
                "grave",
                "fountain",
                "sacrifice_altar"
            };
    }
    /// <summary>
    /// Elite battle ids of level mapIndex + 1.
    /// </summary>
    static List<string> GenerateSpecialBattles()
    {
        int level = GameData.Instance().data.mapIndex + 1;
        var sids = Configs.ListBattles().Where(bc => bc.type == BattleConfig.BattleType.Elite && bc.level == level).Select(b => b.sid);
        return sids.ToList();
    }
}
