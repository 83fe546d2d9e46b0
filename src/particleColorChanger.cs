/*
 * Every frame, in edit mode too, writes each entry's gradient into the colour-over-lifetime module
 * of each particle system listed in that entry.
 */
using UnityEngine;


[ExecuteInEditMode]
public class particleColorChanger : MonoBehaviour {
    public colorChange[] colorChangeList;

    private void Update() {
        for (int i = 0; i < colorChangeList.Length; i++) {
            for (int i2 = 0; i2 < colorChangeList[i].colored_ParticleSystem.Length; i2++) {
                // The module struct is a handle onto the particle system, so setting color on this
                // copy applies directly to the system.
                ParticleSystem.ColorOverLifetimeModule col =
                    colorChangeList[i].colored_ParticleSystem[i2].colorOverLifetime;
                col.color = colorChangeList[i].customer_Gradient;
            }
        }
    }

    [System.Serializable]
    public class colorChange {
        public string Name;
        public ParticleSystem[] colored_ParticleSystem;
        public Gradient        customer_Gradient;
    }
}
