using System;
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Waits until the obstacle lies within 3 units of the NavMesh on area mask 1, then invokes the
/// callback once.
/// </summary>
public class SetNavMeshObstacle : MonoBehaviour
{
    public NavMeshObstacle Obstacle;

    public Action CallBackFunction;

    public IEnumerator ObstacleChecker()
    {
        // This waits forever if no NavMesh is ever found near the position.
        while (!NavMesh.SamplePosition(Obstacle.transform.position, out _, 3f, 1))
        {
            //Зацикливаем метод до тех пор, пока не будет валидную позицию в NavMesh
            yield return new WaitForEndOfFrame();
        }

        // CallBackFunction must be set before the coroutine starts.
        CallBackFunction();
    }
}
