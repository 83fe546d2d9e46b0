/*
 * Destroys its game object once the scaled frame time summed in Update reaches deathtimer seconds,
 * ten by default.
 */
using UnityEngine;


public class destroyMe : MonoBehaviour {
    public float deathtimer = 10f;

    private float timer;

    private void Start() {
    }

    private void Update() {
        timer += Time.deltaTime;
        if (timer >= deathtimer) {
            Destroy(gameObject);
        }
    }
}
