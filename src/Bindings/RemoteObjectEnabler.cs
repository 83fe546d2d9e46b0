namespace Bindings
{
    using UnityEngine;

    // Use it on object to sync with remote setting variables.
    public class RemoteObjectEnabler : MonoBehaviour
    {
        [SerializeField]
        private RemoteKeyName remoteKey;
        [SerializeField]
        private bool defaultValue = true;

        /// <summary>
        /// Checked on each enable. The object hides itself when the remote flag is false, and falls
        /// back to defaultValue when no flag is set.
        /// </summary>
        private void OnEnable()
        {
            if(!RemoteParameterBinding.GetRemoteParameter(remoteKey, defaultValue))
            {
                this.gameObject.SetActive(false);
            }
        }
    }
}
