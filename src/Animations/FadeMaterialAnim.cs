/*
 * Fades a renderer's material to transparent with a DOTween tween and copies the fading alpha onto
 * the start colour of every child particle system. Awake keeps both the shared material and a
 * per-renderer copy. During the delay of StartFading the shared material stays on show;
 * OnAnimStart then swaps in the copy, and Update copies its alpha to the particles while
 * fadeParticles is set. ResetAnim runs on restart, on completion or from outside: it kills the
 * tween and restores the shared material and the saved particle colours, and completion then
 * raises AnimEndEvent.
 */
namespace Animations
{
    using UnityEngine;
    using System;
    using DG.Tweening;
    public class FadeMaterialAnim : MonoBehaviour
    {
        public Action AnimStartEvent;
        public Action AnimEndEvent;

        private bool isAnimating;

        public Transform Trans { get; private set; }
        private Renderer rend;
        private Material originMat;
        private Material animMat;
        private Tweener animMatTween;
        private bool fadeParticles;
        private ParticleSystem.MainModule[] particlesModule;
        private ParticleSystem.MinMaxGradient[] particlesDefCol;
        private Color targetCol;

        private void Awake()
        {
            Trans = this.transform;
            rend = this.GetComponentInChildren<Renderer>();
            var particles = this.GetComponentsInChildren<ParticleSystem>();
            particlesModule = new ParticleSystem.MainModule[particles.Length];
            particlesDefCol = new ParticleSystem.MinMaxGradient[particles.Length];
            for (int i = 0; i < particlesModule.Length; i++)
            {
                particlesModule[i] = particles[i].main;
                particlesDefCol[i] = particles[i].main.startColor;
            }
            originMat = rend.sharedMaterial;
            // Reading material gives the renderer its own copy, so fading it leaves other users of
            // the shared material untouched; the next line puts the shared one back until a fade
            // starts.
            animMat = rend.material;
            rend.sharedMaterial = originMat;
        }

        public void StartFading(float delay, float duration)
        {
            ResetAnim();

            isAnimating = true;
            // Each fade starts from the original colour, so a fade that was cut short does not
            // begin already partly transparent.
            animMat.color = originMat.color;
            // OnStart runs only after the delay, so the renderer keeps the shared material until
            // then.
            animMatTween = animMat.DOFade(0, duration).SetDelay(delay).OnComplete(OnAnimEnd).OnStart(OnAnimStart);
        }

        public void ResetAnim()
        {
            if (!isAnimating)
            {
                return;
            }

            Clean();

            rend.sharedMaterial = originMat;
            for (int i = 0; i < particlesModule.Length; i++)
            {
                particlesModule[i].startColor = particlesDefCol[i];
            }
            // Update stops copying the fade into the particles.
            isAnimating = fadeParticles = false;
        }

        private void OnAnimStart()
        {
            fadeParticles = particlesModule.Length != 0;
            rend.sharedMaterial = animMat;
            if (AnimStartEvent != null)
            {
                AnimStartEvent();
            }
        }

        private void OnAnimEnd()
        {
            ResetAnim();

            isAnimating = fadeParticles = false;

            if (AnimEndEvent != null)
            {
                AnimEndEvent();
            }
        }

        private void Clean()
        {
            if (animMatTween != null)
            {
                // The completion callback is dropped first so that a killed tween never reaches
                // OnAnimEnd or raises AnimEndEvent.
                animMatTween.OnComplete(null);
                animMatTween.Kill();
                animMatTween = null;
            }
        }

        private void Update()
        {
            if (fadeParticles)
            {
                for (int i = 0; i < particlesModule.Length; i++)
                {
                    targetCol = particlesModule[i].startColor.color;
                    // Only the alpha is taken from the material: a particle colour of (1, 0.5, 0,
                    // 1) with material alpha 0.3 becomes (1, 0.5, 0, 0.3).
                    targetCol.a = animMat.color.a;
                    particlesModule[i].startColor = targetCol;
                }
            }
        }
    }
}
