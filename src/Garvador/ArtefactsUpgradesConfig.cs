/*
 * Serializable data: an artefact sid with upgrade entries, each holding a sid, an int count array
 * and an isSum flag.
 */
using System;

namespace Garvador
{
    [Serializable]
    public class ArtefactsUpgradesConfig
    {
        public string sid;

        public UpdateInfo[] data;

        [Serializable]
        public class UpdateInfo
        {
            public string sid;
            
            public int[] count;

            public bool isSum;
        }
    }
}
