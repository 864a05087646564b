/*
 * Keeps a stack of sound sets, one per screen, each mapping sound ids to loaded sound sets. me
 * returns the top of the stack and builds a new SettingsSounds when the stack is empty.
 * OnDestroyLevel pops the top entry.
 */
using System.Collections.Generic;

namespace Garvador
{
    public abstract class ISoundGiver
    {
        public static ISoundGiver me
        {
            get
            {
                if (_me.Count > 0)
                    return _me.Peek();
                else
                    return new SettingsSounds();
            }
        }

        /// <summary>
        /// The dictionary must exist before Init runs, because Init adds entries to it. Init runs
        /// before any subclass constructor body.
        /// </summary>
        public ISoundGiver()
        {
            m_dict = new Dictionary<string, SoundSet>();
            Init();
        }

        public void OnDestroyLevel()
        {
            _me.Pop();
        }
        protected static Stack<ISoundGiver> _me = new Stack<ISoundGiver>();

        protected Dictionary<string, SoundSet> m_dict;

        protected abstract void Init();

        protected void AddEntry(string _sid, int priority, string group, Sound.MixerGroup mixerGroup)
        {
            SoundSet ss = SoundManager.LoadSet("ui/" + _sid, priority: priority, groupID: group, mixerGroup: mixerGroup);
            // Dictionary.Add throws if the same id is registered twice on one giver.
            m_dict.Add(_sid, ss);
        }

        protected void AddEntry(string _sid, int priority, Sound.MixerGroup mixerGroup = Sound.MixerGroup.UISounds)
        {
            AddEntry(_sid, priority, _sid, mixerGroup);
        }

        protected void AddVoiceEntry(string _sid, string path, int priority)
        {
            SoundSet ss = SoundManager.LoadSet("voice/" + path + "/" + _sid, priority: priority, groupID: "voice", mixerGroup: Sound.MixerGroup.Voice);
            m_dict.Add(_sid, ss);
        }

        public SoundSet GetSound(string _sid)
        {
            SoundSet ss;

            // Returns null for an id that was never added.
            if (m_dict.TryGetValue(_sid, out ss)) return ss;

            return null;
        }
    }
}
