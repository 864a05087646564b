/*
 * Loads prefabs from Resources through a lazily created single instance and caches each loaded
 * object by path, so later instantiations reuse it. Textures and sprites are loaded directly each
 * call, without caching. When a path loads nothing, InstPref logs it and returns null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Garvador.System
{
    public class Res
    {
        static Res me;

        Dictionary<string, UnityEngine.Object> dictResources = new Dictionary<string, UnityEngine.Object>();

        public Res()
        {
            // Any newly constructed Res replaces the instance that Instance() returns, and that
            // replacement starts with an empty cache.
            me = this;
        }

        public static Res Instance()
        {
            if (me == null)
            {
                me = new Res();
            }
            return me;
        }

        /// <summary>
        /// Загрузить префаб
        /// </summary>
        public void PreLoadPref(string _pref)
        {
            if (!dictResources.ContainsKey(_pref))
            {
                UnityEngine.Object prefab = Resources.Load(_pref);
                // A null result is cached too, so a missing path is not looked up again.
                dictResources[_pref] = prefab;
            }
        }

        /// <summary>
        /// Создать экземпляр префаба
        /// </summary>
        public GameObject InstPref(string _pref)
        {
            return InstPref(_pref, Vector3.zero);
        }

        public GameObject InstPref(string _pref, Vector3 _pos, Transform parent = null)
        {
            UnityEngine.Object prefab;
            // A cached null is reused, so a path that once failed keeps returning null until a new
            // Res is created.
            if (dictResources.ContainsKey(_pref))
            {
                prefab = dictResources[_pref];
            }
            else
            {
                prefab = Resources.Load(_pref);
                dictResources[_pref] = prefab;
            }

            if (prefab == null)
            {
                Debug.Log("dont load pref " + _pref);
                return null;
            }

            // The copy is placed at _pos with no rotation under parent; the one-argument overload
            // places it at the origin with no parent.
            GameObject obj = GameObject.Instantiate(prefab, _pos, Quaternion.identity, parent) as GameObject;
            if (obj == null)
            {
                Debug.Log("dont load pref " + _pref);
            }
            return obj;
        }

        public Texture GetTexture(string _name)
        {
            // Unlike prefabs, textures and sprites skip the cache; each call goes to
            // Resources.Load.
            Texture t = Resources.Load<Texture>(_name);
            if (null == t)
            {
                Debug.Log("texture " + _name + "dont found");
            }
            return t;
        }

        public Sprite GetSprite(string _name)
        {
            Sprite t = Resources.Load<Sprite>(_name);
            if (null == t)
            {
                Debug.Log("sprite " + _name + "dont found");
            }
            return t;
        }
    }
}
