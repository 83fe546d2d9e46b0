/*
 * Switches a physics rope between simulated and frozen. Awake takes every child after the first as
 * a rope link, stores its Rigidbody and resting local position, and connects lastItem's
 * SpringJoint to the final link. EnableRope turns on gravity and dynamics from rest. DisableRope
 * makes the links kinematic and snaps them back to their stored poses.
 */
using UnityEngine;

public class Rope : MonoBehaviour {
    [SerializeField]
    private Transform lastItem;

    private Vector3 lastItemPos;
    private Rigidbody[] ropeRigid;
    private Vector3[] ropeDefPos;

    private void Awake() {
        lastItemPos = lastItem.localPosition;

        int childCount = transform.childCount;

        ropeRigid = new Rigidbody[childCount - 1];
        ropeDefPos = new Vector3[childCount - 1];

        // Child 0 is skipped, so 5 children give 4 links. At least two children are needed for the
        // joint hookup below.
        for (int j = 1; j < childCount; j++) {
            Transform ropeLink = transform.GetChild(j);

            ropeRigid[j - 1] = ropeLink.GetComponent<Rigidbody>();
            ropeDefPos[j - 1] = ropeLink.localPosition;
        }

        // The last child is the end of the chain that lastItem hangs from.
        lastItem.GetComponent<SpringJoint>().connectedBody = ropeRigid[ropeRigid.Length - 1];
    }

    public void EnableRope() {
        lastItem.localPosition = lastItemPos;
        for (int i = 0; i < ropeRigid.Length; i++) {
            ropeRigid[i].useGravity = true;
            ropeRigid[i].isKinematic = false;
            // Velocities are zeroed so motion left from an earlier run does not carry over.
            ropeRigid[i].velocity = Vector3.zero;
            ropeRigid[i].angularVelocity = Vector3.zero;
            ropeRigid[i].WakeUp();
        }
    }

    public void DisableRope() {
        for (int i = 0; i < ropeRigid.Length; i++) {
            ropeRigid[i].useGravity = false;
            // Made kinematic before moving, so physics does not push back against the reset pose.
            ropeRigid[i].isKinematic = true;
            ropeRigid[i].transform.localPosition = ropeDefPos[i];
            ropeRigid[i].transform.localRotation = Quaternion.identity;
            ropeRigid[i].Sleep();
        }

        lastItem.localPosition = lastItemPos;
    }
}
