/*
 * Every 0.2 s, collects what each registered FieldOfView can see, merges it into one list without
 * duplicates, and broadcasts that list through a static event. The static Transmitter reference is
 * set in Awake so other scripts can reach this instance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#region FOGTransmitter class

/// <summary>
///     FOGTransmitter class. Find targets for all stored in fovClasses FieldOfView classes.
/// </summary>
public class FOGTransmitter : MonoBehaviour
{
    #region New event and delegate

    public static event TargetsVisibilityChange OnTargetsVisibilityChange;

    #endregion

    public static FOGTransmitter Transmitter; //For calling this class from other scripts
    #region References

    public List<Transform> visibleTargets;

    #endregion

    #region Lists

    public List<FieldOfView> fovClasses = new List<FieldOfView>();

    #endregion

    #region Awake

    private void Awake()
    {
        Transmitter = this;
    }

    #endregion

    #region Start

    private void Start()
    {
        visibleTargets = new List<Transform>();
        // Started by name, so StopCoroutine with the same string can end the loop.
        StartCoroutine("FindTargetsWithDelay", 0.2f);
    }

    #endregion

    #region FindTargetsWithDelay

    private IEnumerator FindTargetsWithDelay(float delay)
    {
        //Endless cycle for finding targets...
        while (true)
        {
            yield return new WaitForSeconds(delay);

            visibleTargets.Clear();
            foreach (var view in fovClasses)
            {
                var targets = view.FindVisibleTargets();
                var objects = view.FindVisibleObjects();
                if (targets != null)
                {
                    visibleTargets.AddRange(targets);
                    // A view's own transform is added only when its target search returned a list.
                    visibleTargets.Add(view.MyTransform);
                }
                if (objects != null)
                {
                    visibleTargets.AddRange(objects);
                }
            }

            // When nothing is visible no event is raised, so listeners keep the last list they
            // received.
            if (visibleTargets.Count > 0)
            {
                // The event receives this new list, which the next pass clears and refills in
                // place, so a listener that keeps the reference sees it change.
                visibleTargets = visibleTargets.Distinct().ToList();
                if (OnTargetsVisibilityChange != null)
                    OnTargetsVisibilityChange.Invoke(visibleTargets);
            }
        }
    }

    #endregion
}

#endregion
