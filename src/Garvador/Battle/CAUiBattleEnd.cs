/*
 * Drives the end-of-battle screen. Init switches between the victory and defeat panels and lists
 * each dropped item from the drop generator as its sid and rarity, separated by commas. The button
 * handlers either reload the first scene in the build list or quit the application.
 */
using Garvador.Battle;
using Garvador.System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Garvador.Battle
{
    public class CAUiBattleEnd : MonoBehaviour
    {
        public GameObject goVictory;
        public GameObject goLose;

        public Text textDrop;

        public void Init(bool _victory)
        {
            goVictory.SetActive(_victory);
            goLose.SetActive(!_victory);


            string str = string.Empty;
            var arrL = TorroRen.me.dropGenerator.dropItems;
            for (int i = 0; i < arrL.Count; i++)
            {
                if (i != 0) str += ", ";
                var l = arrL[i];
                str += l.sid;
                str += " rare:" + l.rare;
            }
            textDrop.text = str;
        }
        
        public void OnBtnRetry()
        {
            SceneManager.LoadScene(0);
        }

        public void OnBtnExit()
        {
            Application.Quit();
        }
    }
}
