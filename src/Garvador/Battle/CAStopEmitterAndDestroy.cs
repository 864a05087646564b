/*
 * Stops every particle system on this object and its children when it starts, then destroys the
 * object once a countdown, three seconds by default, runs out.
 */
using UnityEngine;

namespace Garvador.Battle
{ 
    public class CAStopEmitterAndDestroy : MonoBehaviour
    {
        float lifeTimeLeft = 3;

        public float LifeTimeLeft
        {
            get { return lifeTimeLeft; }
            set { lifeTimeLeft = value; }
        }

        void Start()
        {
            ParticleSystem[] particles =  gameObject.GetComponentsInChildren<ParticleSystem>();

            foreach(ParticleSystem ps  in particles){
                ps.Stop();
            }


            ParticleSystem particl = gameObject.GetComponent<ParticleSystem>();

            if (null != particl)
            {
                particl.Stop();
            }


            // With no particle system at all, the countdown is zeroed, so the first Update
            // destroys the object.
            if (particles.Length == 0 && particl == null)
            {
                 lifeTimeLeft = 0;
            }
        }



        void Update()
        {
            lifeTimeLeft -= Time.smoothDeltaTime;

            if(lifeTimeLeft <= 0)
            Destroy(gameObject);
        }
    }
}
