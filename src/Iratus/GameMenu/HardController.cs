/*
 * When the saved difficulty is Hard, replaces the Iratus skeleton graphic's data with the hard
 * asset and rebuilds it, then destroys this helper object in every case.
 */
using Garvador;
using static Garvador.SaveData;
using Spine.Unity;
using UnityEngine;

namespace Iratus.GameMenu
{
    public class HardController : MonoBehaviour
    {
        public SkeletonGraphic iratus;
        public SkeletonDataAsset hardIratusAsset;

        void Start()
        {
            if(GameData.Instance().data.gameDifficulty == GameDifficulty.Hard)
            {
                iratus.skeletonDataAsset = hardIratusAsset;
                iratus.Initialize(true);
            }
            Destroy(gameObject);
        }
    }
}
