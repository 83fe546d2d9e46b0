/*
 * Plays a set of child particle systems as one effect at a given position, optionally tinting them
 * with the obstacle's color.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Obstacles {
    public class ObstacleParticle : MonoBehaviour {
        [SerializeField] private bool dontChangeColor = false;
        [SerializeField] private ObstacleTypeEnum obstacleType;
        public ObstacleTypeEnum ObstacleType { get { return obstacleType; } }
        private Transform trans;
        private float myZ;
        /// <summary>
        /// Stays true while any child system is still playing.
        /// </summary>
        public bool IsPlaying {
            get {
                foreach (var part in particlesList) {
                    if (part.isPlaying) { 
                        return true;
                    }
                }
                return false;
            }
        }
        
        // Called when object is created
        private void Awake() {
            trans = transform;
            // The starting depth is kept so that Play can move the effect in x and y without
            // changing its z.
            myZ = trans.position.z;
            GetComponentsInChildren<ParticleSystem>(particlesList);
        }

        // Start paricle effect for object
        public void Play(Vector3 position, Color color) {
            position.z = myZ;
            trans.position = position;
            // When set, the systems keep their own start colors.
            if (!dontChangeColor) { 
                foreach (var child in particlesList) {
                    var main = child.main;
                    main.startColor = color;
                }
            }
            foreach (var child in particlesList) {
                child.Play();
            }
        }

        /// <summary>
        /// Filled once in Awake with every ParticleSystem on this object and its children.
        /// </summary>
        private List<ParticleSystem> particlesList = new List<ParticleSystem>();
    }
}
