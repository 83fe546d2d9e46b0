/*
 * Start gathers every ObstacleParticle below this object, inactive ones included, into a pool.
 * PlayObstacleParticle uses the first idle effect of the requested type. When every effect of that
 * type is playing, it clones the last busy one and keeps the clone in the pool for later calls.
 * The small hit, big hit and small explosion effects each have one serialized player and no pool.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Obstacles {
    /// <summary>
    /// Plays the hit and destruction effects. Obstacle effects are the ObstacleParticle children, one
    /// free per play; a type whose effects are all still playing gets another copy.
    /// </summary>
    public class ParticleController : MonoBehaviourSingleton<ParticleController> {
        [SerializeField]
        private PickupParticles smallHitParticles;

        [SerializeField]
        private PickupParticles bigHitParticles;

        [SerializeField]
        private ParticleSystem smallExplosionParticles;

        private List<ObstacleParticle> obstacleParticles = new List<ObstacleParticle>();

        private void Start() {
            // A call made before Start finds an empty list and plays nothing.
            GetComponentsInChildren(true, obstacleParticles);
        }

        public void PlayObstacleParticle(ObstacleTypeEnum obstacleType, Vector3 position, Color color) {
            ObstacleParticle template = null;
            foreach (var particle in obstacleParticles) {
                if (particle.ObstacleType == obstacleType) {
                    if (!particle.IsPlaying) {
                        particle.Play(position, color);
                        return;
                    }
                    // The last busy effect of the type becomes the model for a copy; a type with
                    // no child effect at all plays nothing.
                    template = particle;
                }
            }

            if (template != null) {
                ObstacleParticle copy = Instantiate(template, transform, true);
                obstacleParticles.Add(copy);
                copy.Play(position, color);
            }
        }

        public void PlaySmallHitParticles(Vector3 position, Vector3 norm, Color color) {
            smallHitParticles.Play(position, norm, color);
        }

        public void PlayBigHitParticles(Vector3 position, Vector3 norm, Color color) {
            bigHitParticles.Play(position, norm, color);
        }

        public void PlaySmallExplosionParticles(Vector3 position) {
            smallExplosionParticles.transform.position = position;
            smallExplosionParticles.Play();
        }
    }
}
