/*
 * Distance helpers, plus nearest-first sorting of game objects or transforms by their squared
 * distance to a point. Sorting on squared length gives the same order as real distance without
 * taking a square root per element.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Calc : MonoBehaviour
{
    /// <summary>
    /// Returns the true distance, with the square root taken.
    /// </summary>
    public static float GetDistance(Vector3 a, Vector3 b)
    {
        return
            Mathf.Sqrt((a - b).sqrMagnitude);
    }

    /// <summary>
    /// Cheaper than GetDistance for comparisons: from (0,0,0) to (3,4,0) it gives 25 rather than 5.
    /// </summary>
    public static float GetSqrDistLinear(Vector3 a, Vector3 b)
    {
        return (a - b).sqrMagnitude;
    }

    public static List<GameObject> FindClosestTargetAndOrder(Vector3 trPosition, IEnumerable<GameObject> listOfObjects)
    {
        return (
                from o in listOfObjects
                orderby (o.transform.position - trPosition).sqrMagnitude
                select o)
            .ToList();
    }

    public static List<Transform> FindClosestTargetAndOrder(Vector3 trPosition, IEnumerable<Transform> listOfObjects)
    {
        return (
                from o in listOfObjects
                orderby (o.position - trPosition).sqrMagnitude
                select o)
            .ToList();
    }

    /// <summary>
    /// Sorts the whole sequence and takes the first entry, so an empty sequence yields null.
    /// </summary>
    public static Transform FindClosestTarget(Vector3 trPosition, IEnumerable<Transform> listOfObjects)
    {
        return (from o in (
                from o in listOfObjects
                orderby (o.position - trPosition).sqrMagnitude
                select o)
            .ToList()
            select o).FirstOrDefault();
    }
}
