/*
 * Keeps a growable pool of ArrowScript clones made from one template child, with a dictionary flag
 * per clone: true while handed out, false while free. GetArrow hands out a free clone or grows the
 * pool, ReleaseArrow frees one, and a game reset frees and resets them all. The template itself is
 * never pooled.
 */
using System.Collections.Generic;
using Sound;
using UnityEngine;

namespace Game.Arrows
{
    public class ArrowController : MonoBehaviourSingleton<ArrowController>
    {
        public int poolCount = 20;

        /// <summary>
        /// Entries are never removed, so the pool only grows.
        /// </summary>
        private Dictionary<ArrowScript, bool> arrows = new Dictionary<ArrowScript, bool>();

        private int countID;

        private ArrowScript arrowObject;

        private Transform trans;
        
        private void Awake()
        {
            trans = transform;
            // Looked up before any cloning, so none of the clones made below can be returned here.
            arrowObject = trans.GetComponentInChildren<ArrowScript>();

            for (int i = 0; i < poolCount; i++)
            {
                InstantiateNewArrow();
            }
            
            arrowObject.SetType(ArrowTypeEnum.Normal);
        }

        void Start()
        {
            GameController.Instance.OnGameResetEvent += ResetGame;
        }

        void ResetGame()
        {
            ResetAllArrows();
        }
        
        /// <summary>
        /// New clones start free and are named Arrow_0, Arrow_1 and so on from countID.
        /// </summary>
        private ArrowScript InstantiateNewArrow()
        {
            ArrowScript arr = Instantiate(arrowObject, transform, false);
            arr.ResetArrow();
            
            arrows.Add(arr, false);
            arr.name = "Arrow_" + countID;
            countID++;

            return arr;
        }

        public ArrowScript GetArrow(ArrowTypeEnum type = ArrowTypeEnum.Normal)
        {
            ArrowScript arr = null;
            
            
            foreach (KeyValuePair<ArrowScript, bool> element in arrows)
            {
                if (!element.Value)
                {
                    // The method returns right after this write, so the enumerator is never
                    // advanced after the dictionary changes.
                    arrows[element.Key] = true;
                    arr = element.Key;
                    
                    arr.SetType(type);
                    
                    return arr;
                }
            }

            // Every clone is busy: the pool grows by one, and the new clone, added as free, is
            // flagged in use below.
            arr = InstantiateNewArrow();
            arr.SetType(type);
            arrows[arr] = true;

            return arr;
        }

        /// <summary>
        /// An arrow that is not in the pool is ignored.
        /// </summary>
        public void ReleaseArrow(ArrowScript arrow)
        {
            foreach (KeyValuePair<ArrowScript, bool> element in arrows)
            {
                if (element.Key == arrow)
                {
                    arrows[element.Key] = false;
                    return;
                }
            }
        }

        public void ResetAllArrows()
        {
            // Keys are copied first because writing values while enumerating the dictionary itself
            // would invalidate the enumerator.
            List<ArrowScript> keys = new List<ArrowScript>(arrows.Keys);

            foreach (ArrowScript key in keys)
            {
                arrows[key] = false;
                key.ResetArrow();
            }
        }

        public void PlayRandomHitSound()
        {
            GuiSoundManager.Instance.PlayRandomSound(GuiSoundTypeEnum.ArrowHit1, GuiSoundTypeEnum.ArrowHit2, GuiSoundTypeEnum.ArrowHit3);
        }
    }
}
