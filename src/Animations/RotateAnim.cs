/*
 * StartRotate and StopRotate only flip a flag that Update reads each frame, so a stopped transform
 * keeps the angle it reached. The default (0,0,90) gives a quarter turn per second about the local
 * z axis.
 */
namespace Animations
{
    using UnityEngine;

    /// <summary>
    /// Turns its transform by rotationSpeed degrees per second while started.
    /// </summary>
    public class RotateAnim : MonoBehaviour
    {
        [SerializeField]
        private Vector3 rotationSpeed = new Vector3(0, 0, 90);

        private bool isRotating;

        public void StartRotate()
        {
            isRotating = true;
        }

        public void StopRotate()
        {
            isRotating = false;
        }

        private void Update()
        {
            if (isRotating)
            {
                transform.Rotate(rotationSpeed * Time.deltaTime);
            }
        }
    }
}
