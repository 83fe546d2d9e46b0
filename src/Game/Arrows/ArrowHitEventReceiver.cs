/*
 * Raises the OnHitted UnityEvent for arrow hits reported through the static
 * ArrowScript.OnHittedEvent when the hit obstacle type is accepted, or when the arrow stopped on a
 * wall or obstacle and its type is accepted. The subscription lasts from Awake to OnDestroy.
 */
using System.Collections.Generic;
using Game.LevelController;
using Obstacles;
using UnityEngine;
using UnityEngine.Events;

namespace Game.Arrows
{
    public class ArrowHitEventReceiver : MonoBehaviour
    {
	    [SerializeField]
	    private List<ObstacleTypeEnum> acceptedObstacleTypes = new List<ObstacleTypeEnum>();

	    [SerializeField]
	    private List<ArrowTypeEnum> acceptedArrowHitTypes = new List<ArrowTypeEnum>();

	    public UnityEvent OnHitted;

	    private void OnDestroy()
	    {
		    ArrowScript.OnHittedEvent -= ArrowHitted;
	    }

	    private void Awake()
	    {
		    ArrowScript.OnHittedEvent += ArrowHitted;
	    }

	    private bool AcceptArrow(ArrowScript a)
	    {
		    return ((a.ArrowState == ArrowStateEnum.HittedWall || a.ArrowState == ArrowStateEnum.HittedObstacle) && acceptedArrowHitTypes.Contains(a.ArrowType));
	    }

	    private void ArrowHitted(ArrowScript a, ObstacleTypeEnum obstacle)
	    {
		    // Either test alone is enough, and if both lists are empty the event never fires.
		    if (acceptedObstacleTypes.Contains(obstacle) || AcceptArrow(a))
		    {
			    OnHitted?.Invoke();
		    }
	    }
    }
}
