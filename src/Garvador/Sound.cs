using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Garvador
{
	/// <summary>
	/// Represents a single sound file, identified by its name.
	/// </summary>
	public class Sound
	{
		public delegate void DOnLoad(Sound _sound);
		public event DOnLoad EventOnLoad;

		// audio mixed group id
		public enum MixerGroup
        {
			None,
			Voice,
			UISounds,
            OtherSounds,
            GetDamage
        }
		public MixerGroup group;
		public string sid;
		// прямая ссылка на клип
		public AudioClip audioClip;
		// статус загрузки аудио из файла
		public bool loaded;

		public Sound(string _sid, MixerGroup _group)
		{
			sid = _sid;
			group = _group;
		}

		// установка флага, подгружен или не подгружен
		public void OnLoad()
		{
			loaded = true;
			if (EventOnLoad != null)
				EventOnLoad(this);
		}
	}

    /// <summary>
    /// Owns the sound cache, the load queue, the playing sets and one AudioSource per mixer group.
    /// It is created lazily by Load or LoadSet.
    /// </summary>
    public class SoundManager
    {
		public static bool loadFromBundle = true;
        // выключить звуки
        public static bool soundsOff = false;        

        static SoundManager me;
		// синглтон

        SoundManager()
        {
            if (loadFromBundle)
            {
                // загрузить ассет бандл
                AssetBundleLoader.me.LoadSoundAssetBundle();
            }

			// The "system/sound" prefab must carry one AudioSource per expected mixer group name.
			// Two sources on the same group make Dictionary.Add throw.
			GameObject obj = Garvador.System.Res.Instance().InstPref("system/sound");
			// загрузка компонента из префаба
			AudioSource[] sources = obj.GetComponents<AudioSource>();
			for (int i = 0; i < sources.Length; i++)
			{
				// в зависимости от источника добавить аудио сорс в различные группы микшера
				switch (sources[i].outputAudioMixerGroup.name)
				{
					case "uiVolume":
						m_source.Add(Sound.MixerGroup.UISounds, sources[i]);
						break;

					case "voiceVolume":
						m_source.Add(Sound.MixerGroup.Voice, sources[i]);
						break;

					case "battleSounds":
						m_source.Add(Sound.MixerGroup.OtherSounds, sources[i]);
						break;

					case "getDamageSounds":
						m_source.Add(Sound.MixerGroup.GetDamage, sources[i]);
						break;
					default:
						Debug.LogWarning("Unexpected MixerGroup!");
						break;
				}
			}

			// The sources survive scene loads, so sounds keep playing across scene changes.
			GameObject.DontDestroyOnLoad(obj);

			// Привязываем обработчик на смену сцены
			UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneChanged;
		}

		// Отключает вызов ивента при смене сцены
		public static void DisableSwapSnap()
		{
			// The flag prevents a second unsubscribe. It is static, so it also survives a new
			// instance.
			if (m_swapDisabled)
				return;
			
			// This dereferences me, so it needs the manager to exist already.
			UnityEngine.SceneManagement.SceneManager.sceneLoaded -= me.OnSceneChanged;
			m_swapDisabled = true;
		}

		static bool m_swapDisabled = false;
		// Вызывает процесс смены снепшота звучания микшера
		void OnSceneChanged(UnityEngine.SceneManagement.Scene scene, LoadSceneMode mode)
		{
			// не менять настройки звука при переходе в режим нескольких сцен
			if (mode == LoadSceneMode.Additive)
				return;
			
			string snapName = string.Empty;
			switch (scene.name) {
				case "battle" : snapName = "BattleSnap";
					break;
				default:
					snapName = "NonBattleSnap";
					break;
			}

			// Every source is assumed to share one AudioMixer. An empty m_source throws here.
			var mixer = m_source.First().Value.outputAudioMixerGroup.audioMixer;
			var snap = mixer.FindSnapshot(snapName);
			// Snapshots blend over one second instead of switching at once.
			snap.TransitionTo(1f);
		}

        // events
        public static Sound Load(string _sid, Sound.MixerGroup group, Sound.DOnLoad _onLoad = null)
		{
			// если в настройках звук выключен
			if (soundsOff)
				return null;

			// проверить есть ли sound
			if (me == null)
			{
				// создать синглтон
				me = new SoundManager();
			}

			// попытаться загрузить звук
			Sound sound = null;
			// A known sound gets no new load request. The callback runs at once if the clip is
			// loaded, otherwise when it finishes loading.
			if (me.dictSounds.TryGetValue(_sid, out sound))
			{
				if (sound.loaded)
				{
					if (_onLoad != null) _onLoad(sound);
				}
				else
				{
					if (_onLoad != null)
						sound.EventOnLoad += _onLoad;
				}
			}
			else
			{
				// The group is fixed by the first request. Later calls with another group reuse
				// the existing Sound.
				sound = new Sound(_sid, group);
				me.dictSounds[_sid] = sound;
				// A new sound's _onLoad callback runs when the clip finishes loading.
				if (_onLoad != null)
					sound.EventOnLoad += _onLoad;
				me.queueLoad.Add(sound);
			}
			return sound;
		}

		// Load all set into SoundSet class
		public static SoundSet LoadSet(string _sid, int priority, string groupID, Sound.MixerGroup mixerGroup)
		{
			// если в настройках звук выключен
			if (soundsOff)
				return null;
			
			// проверить есть ли sound
			if (me == null)
			{
				// создать синглтон
				me = new SoundManager();
			}
			
			// попытаться загрузить звук
			SoundSet set = null;
			// Sets are cached by sid. Priority and groupID from later calls are ignored.
			if (!me.dictSoundSet.TryGetValue(_sid, out set))
			{
				set = new SoundSet();
				set.type = groupID;
				set.priority = priority;
				me.dictSoundSet[_sid] = set;
				
				set.Load(_sid, mixerGroup);
			}

			return set;
		}

		public static void PlaySetQueue(string groupID, SoundSet set, float wantedDelay = 0f)
		{
			// если в настройках звук выключен
			if (soundsOff)
				return;

			// Sets queued under the same groupID play one after another. wantedDelay is taken only
			// when the queue object is first created.
			var delaySet = me.m_setsQueue.Find(s => s.sid == groupID);
			
			if (delaySet == null) 
			{
				delaySet = new SoundDelaySet(groupID);
				delaySet.wantedDelay = wantedDelay;
				me.m_setsQueue.Add(delaySet);
			}
			
			delaySet.AddInQueue(set);
		}
		
		// Выставляет в проигрывание полученный саунд сет на сцене
		public static void PlaySet(Transform _parent, SoundSet _set)
		{
			// если в настройках звук выключен
			if (soundsOff)
				return;

			// пустая ссылка на сэт
			if (_set == null)
				return;

			// пустой сэт
			if (!_set.HasSounds())
				return;
			
            SoundSet sndSet;
			// Only one set per type plays at a time. A new set is dropped while the current one
			// has more than 0.5 s left or has a higher priority.
			if (me.nowPlaying.TryGetValue(_set.type, out sndSet))
			{
				if (sndSet != null)
				{
					// этот тип уже проигрывается и не может быть прерван
					if (sndSet.playtimeLeft > 0.5f
						|| sndSet.priority > _set.priority)
                    {
						return;
					}
				}
				
				// самозамена
				me.nowPlaying[_set.type] = _set;
			}
			else
			{
				// добавить в проигрыш
				me.nowPlaying.Add(_set.type, _set);
			}
			
			// Playback itself happens in LateProcess through SoundSet.Process.
			_set.needPlay = true;
		}

		// Проиграть какой либо самостоятельный звуковик
		public static void Play(Transform _parent, Sound _sound)
		{
			if (soundsOff)
				return;
		
			// проверить существует ли в эмиссиооном словаре указанный миксер
			AudioSource audio_source;
			// A sound whose group has no AudioSource (for example None) is silently ignored.
			if (me.m_source.TryGetValue(_sound.group, out audio_source))
			{
				// проверить загружен ли аудио клип
				if (_sound.loaded)
				{
					audio_source.PlayOneShot(_sound.audioClip);

                    if (_sound.group == Sound.MixerGroup.Voice)
                    {
                        CAUiSubtiles.Show(_sound.sid);
                    }
				}
				else
				{
					// Each Play before loading adds another handler, and SoundLoaded removes only
					// one per call.
					_sound.EventOnLoad += SoundLoaded;
				}
			}
		}

		static void SoundLoaded(Sound _sound)
		{
			me.m_source[_sound.group].PlayOneShot(_sound.audioClip);

            if (_sound.group == Sound.MixerGroup.Voice)
            {
                CAUiSubtiles.Show(_sound.sid);
            }

            _sound.EventOnLoad -= SoundLoaded;
		}

		/// <summary>
		/// late process
		/// </summary>
		public static void LateProcess()
        {
            if (me == null)
            {
                return;
            }

            // The keys are copied because entries are removed while iterating.
            string[] keys = me.nowPlaying.Keys.ToArray();

            for (int i = 0; i < keys.Length; i++)
			{
                // если уже время закончилось
				SoundSet set = me.nowPlaying[keys[i]];
				if (set != null && set.Process())
				{
					me.nowPlaying.Remove(keys[i]);
				}
			}
		}

		static void LoadFromDisk()
		{
			bool doNextFileLoad = false;

			if (me.wwwLoad == null)
			{
				doNextFileLoad = true;
			}
			else if (me.wwwLoad.isDone)
			{
				// звук загружен
				me.lodingSound.audioClip = me.wwwLoad.GetAudioClip();
				me.lodingSound.OnLoad();

				me.wwwLoad = null;

				doNextFileLoad = true;
			}
			else if (me.wwwLoad.error != null && me.wwwLoad.error != "")
			{
				// если данный звуковик не может быть загружен, потому что в пути к нему есть ошибка
				me.lodingSound.OnLoad();

                me.wwwLoad = null;

                doNextFileLoad = true;
			}

			if (doNextFileLoad && me.queueLoad.Count > 0)
			{
                me.lodingSound = me.queueLoad[0];
				me.queueLoad.RemoveAt(0);

				string path = "file:///" + Application.streamingAssetsPath + "/Sounds/" + me.lodingSound.sid + ".wav";

				me.wwwLoad = new WWW(path);

			}
		}

		/// <summary>
		/// The whole queue is loaded synchronously in one frame. Nothing happens until the bundle
		/// exists.
		/// </summary>
		static void LoadFromBundle()
		{
            // подгрузить ассет бандл
            AssetBundle bundle = AssetBundleLoader.me.assetBundle;
			if (null == bundle)
				return;
			
			foreach (var sound in me.queueLoad) {
                string path = "assets/" + sound.sid + ".wav";
                UnityEngine.Object obj = bundle.LoadAsset(path);
				sound.audioClip = obj as AudioClip;
				if (null == sound.audioClip)
				{
					Debug.Log("sound " + path + " dont load from assets");
				}
				sound.OnLoad();
			}
			me.queueLoad.Clear();
		}

		/// <summary>
		/// Process this instance.
		/// </summary>
		public static void Process()
		{
			// если в настройках звук выключен
			if (soundsOff)
				return;

			if (me == null)
				return;
			
			// After RemoveAt, the index steps back so that the element which moved into slot i is
			// not skipped.
			for (var i = 0; i < me.m_setsQueue.Count; ++i)
			{
				me.m_setsQueue[i].Process();
				
				if (me.m_setsQueue[i].needDelete)
				{
					me.m_setsQueue.RemoveAt(i);
					--i;
				}
			}

			if (loadFromBundle)
			{
				// подгрузка нового файла
				LoadFromBundle();
			}
			else
			{
				LoadFromDisk();
			}
		}
		
        // a dictionary of sounds, identified by their unique names
        Dictionary<string, Sound> dictSounds = new Dictionary<string, Sound>();
		// все типы звуковиков, если они загружены
        Dictionary<string, SoundSet> dictSoundSet = new Dictionary<string, SoundSet>();
        // очередь на подгрузку
        List<Sound> queueLoad = new List<Sound>();
        // текущий загружаемый звук
        Sound lodingSound;
        // www upload
        WWW wwwLoad;

        // текущие проигрываемые типы
		Dictionary<string, SoundSet> nowPlaying = new Dictionary<string, SoundSet>();

		// источники звука
		Dictionary<Sound.MixerGroup, AudioSource> m_source = new Dictionary<Sound.MixerGroup, AudioSource>();
		
		/// <summary>
		/// Plays queued sets in order, waiting for each clip's length plus wantedDelay. It deletes
		/// itself when the queue runs dry.
		/// </summary>
		class SoundDelaySet
		{
			public readonly string sid;
			public float wantedDelay;
			public bool needDelete;
			
			float timeLeft;
			Queue<SoundSet> set = new Queue<SoundSet>();
			
			public SoundDelaySet(string sid)
			{
				this.sid = sid;
			}
			public void AddInQueue(SoundSet _set)
			{
				set.Enqueue(_set);
				needDelete = false;
			}
			public void Process()
			{
				timeLeft -= Time.deltaTime;
				
				if (timeLeft <= 0)
				{
					if (set.Count > 0)
					{
						var soundSet = set.Dequeue();
						Sound clip = soundSet.GetNext();
						
						if (clip.loaded)
						{
							PlayClip(clip);
						}
						else
						{
							clip.EventOnLoad += PlayClip;
							// A large wait blocks the queue until PlayClip resets the timer when
							// loading finishes.
							timeLeft = 100000;
						}
					}
					else
					{
						needDelete = true;
					}
				}
			}
			
			void PlayClip(Sound clip)
			{
				SoundManager.Play(null, clip);
				// Example: a 2.5 s clip with wantedDelay 0.5 waits 3 s before the next set.
				timeLeft = (clip.audioClip != null ? clip.audioClip.length : 0f) + wantedDelay;
			}
		}
		
		List<SoundDelaySet> m_setsQueue = new List<SoundDelaySet>();
	}

	/// <summary>
	/// Sound set.
	/// </summary>
	public class SoundSet
	{
        int lastPlayedIndex = -1;
        Sound[] sounds;

		// можно как то использовать для обрезки спилов звуков
        public float playtimeLeft = 0;
        // приоритет
        public int priority;
        // идентификатор для группировки звуков по смыслу, какую музыку прервать, какую нет, как проигрывать,
        // в текущей реализации только один тип сэта воспроизводится, остальные над ним будут перебиты, приоритет тут проверяется
        public string type;
		// флаг для одновременной подгрузки например 
		public bool needPlay;
		
        public SoundSet()
        {
        }
		
        /// <summary>
        /// Loads SoundSet from asset bundle or from directory.
        /// </summary>
        public void Load(string _sid, Sound.MixerGroup group)
		{
            if (SoundManager.loadFromBundle)
            {
                // Each child of "sounds/<sid>" in the bundle becomes one Sound of the set.
                string assetPath = "sounds/" + _sid;
                AssetBundleLoader.Element elems = AssetBundleLoader.me.GetElements(assetPath);
                if (elems == null)
                {
                    return;
                }

                List<Sound> listSounds = new List<Sound>();

                foreach (var elem in elems.childs)
                {
                    listSounds.Add(SoundManager.Load(elem.fullName, group));
                }

                ShuffleSounds(listSounds);
            }
            else
            {
                string path = Configs.GetDataPath() + "Sounds/" + _sid + "/";
                string[] listFile = Directory.GetFiles(path);

                List<Sound> listSounds = new List<Sound>();

                for (int i = 0; i < listFile.Length; ++i)
                {
                    // проверить если файл является метаинформацией
                    if (listFile[i].Contains(".meta"))
                        continue;

                    string fileName = Path.GetFileNameWithoutExtension(listFile[i]);
                    listSounds.Add(SoundManager.Load(string.Empty + _sid + "\\" + fileName, group));
                }

                ShuffleSounds(listSounds);
            }
		}
		
		/// <summary>
		/// The shuffle moves the previous last element away from index 0, so the same sound does
		/// not play twice in a row across reshuffles.
		/// </summary>
		void ShuffleSounds(List<Sound> listSounds)
		{
			List<Sound> shuffled = new List<Sound>();
			
			var last = listSounds.LastOrDefault();
			
			while (listSounds.Count > 0)
			{
				int rand = UnityEngine.Random.Range(0, listSounds.Count);
				shuffled.Add(listSounds[rand]);
				listSounds.RemoveAt(rand);
			}
			
			if (shuffled.Count > 1 && shuffled[0] == last)
			{
				shuffled.RemoveAt(0);
				shuffled.Insert(UnityEngine.Random.Range(1, shuffled.Count), last);
			}
			
			sounds = shuffled.ToArray();
		}
		
		/// <summary>
		/// Gets the next.
		/// </summary>
		/// <returns>The next.</returns>
		public Sound GetNext()
		{
			if (!HasSounds())
				return null;
			
			// When the index runs past the end, it wraps to 0 and the order is reshuffled.
			if (++lastPlayedIndex == sounds.Length)
			{
				lastPlayedIndex = 0;
				ShuffleSounds(sounds.ToList());
			}
			
			return sounds[lastPlayedIndex];
		}
		
		public bool HasSounds()
		{
			return sounds != null && sounds.Length > 0;
		}

		public bool Process()
		{
			if (needPlay)
			{
				needPlay = false;
				Sound snd = GetNext();
				
				// needPlay was already cleared, so a clip that is not loaded yet is skipped rather
				// than retried.
				if (snd == null || !snd.loaded)
					return false;
				
				SoundManager.Play(null, snd); 
				playtimeLeft = snd.audioClip != null ? snd.audioClip.length : 0f;
			}
			else
			{
				// Uses unscaled time, so pause or slow motion does not extend a set's play window.
				playtimeLeft -= Time.unscaledDeltaTime;

				if (playtimeLeft <= 0)
					return true;
			}
			
			return false;
		}
	}
}
