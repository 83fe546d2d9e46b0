/*
 * Plays every child particle system as one burst at a hit point. The burst can be turned to face
 * along the hit normal and recoloured to the obstacle colour. Play moves the burst to the hit
 * point and detaches it from any parent, so it stays in place while the obstacle moves or is
 * recycled. Play also enables the component, and Update disables it again once no child system is
 * playing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Obstacles
{
    public class PickupParticles : MonoBehaviour
    {
        [SerializeField]
        bool unparentParticles;
        [SerializeField]
        bool changePickupParticlesMat;
        [SerializeField]
        bool rotatePickupParticles;
        [SerializeField]
        float rotatePickupOffset;

        List<ParticleSystem> particlesList = new List<ParticleSystem>();
        List<Renderer> particleRends = new List<Renderer>();

        Transform trans;

        public bool isPlaying {
            get {
                foreach (ParticleSystem particle in particlesList) {
                    if (particle.isPlaying)
                        return true;
                }
                return false;
            }
        }

        void Awake() {
            trans = transform;
            // Collects systems on this object and its children, with a renderer looked up for each
            // at the same index.
            GetComponentsInChildren<ParticleSystem>(particlesList);
            foreach (ParticleSystem particle in particlesList) {
                particleRends.Add(particle.GetComponent<Renderer>());
            }
            if (unparentParticles)
                trans.parent = trans.parent.parent;
        }

        public void Play(Vector3 pos, Vector3 norm, Color col) {
            foreach (ParticleSystem particle in particlesList) {
                // Stops and clears a burst still running so a new hit restarts it cleanly.
                if (particle.isPlaying)
                    particle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
            //--- new position
            trans.position = pos;
            if (rotatePickupParticles) {
                // The angle of the normal minus 90 degrees points local up along the normal. A
                // normal of (1, 0) gives -90 plus rotatePickupOffset.
                trans.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(norm.y, norm.x) * Mathf.Rad2Deg - 90 + rotatePickupOffset);
            }
            //--- change color
            if (changePickupParticlesMat) {
                foreach (Renderer r in particleRends) {
                    r.material.color = col;
                }
            }
            //--- start all particles
            foreach (ParticleSystem particle in particlesList) {

                particle.Play(true);
            }
            //--- freeze position & color
            trans.parent = null;
            // enable update
            enabled = true;

        }

        /// <summary>
        /// Polls while any system is playing, then disables itself until Play enables it again.
        /// </summary>
        void Update() {
            if (isPlaying)
                return;
            enabled = false;
        }
    }
}
