// Stand-in for the Photon PUN client (not Photon itself): network views and RPCs. Other players are
// played by the stand-in server, so an RPC runs here for every target that includes this client.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class PhotonView : UnityEngine.MonoBehaviour
{
    static int _nextSceneId = 1;
    int _viewID;

    public int ownerId;
    public object[] instantiationData;
    public bool isRuntimeInstantiated;

    public int viewID
    {
        get { return _viewID; }
        set { _viewID = value; }
    }
    public bool isSceneView { get { return ownerId == 0; } }
    public PhotonPlayer owner { get { return PhotonNetwork.Player(ownerId); } }
    public bool isOwnerActive { get { var o = owner; return o != null && !o.IsInactive; } }

    public bool isMine
    {
        get
        {
            if (PhotonNetwork.offlineMode) return true;
            return ownerId == PhotonNetwork.player.ID || (!isOwnerActive && PhotonNetwork.isMasterClient);
        }
    }

    /// <summary>
    /// A scene view is numbered in the order its scene wakes it, from 1, so that a scene loaded again
    /// gives its views the same ids (the editor numbers them once, in the scene file).
    /// </summary>
    void Awake()
    {
        if (_viewID != 0) return;
        if (!UnityEngine.Object.FindObjectsOfType<PhotonView>().Any(v => v != this && v.isSceneView && v.viewID != 0)) _nextSceneId = 1;
        _viewID = _nextSceneId++;
    }

    public static PhotonView Find(int viewID)
    {
        return UnityEngine.Object.FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.viewID == viewID);
    }

    public static PhotonView Get(Component component) { return component.GetComponent<PhotonView>(); }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.RPC(this, methodName, target, parameters ?? new object[] { null });
    }

    /// <summary>Runs the [PunRPC] method of that name on this object's scripts.</summary>
    internal void ExecuteRpc(string methodName, object[] parameters, PhotonPlayer sender)
    {
        bool found = false;
        foreach (var script in GetComponents<UnityEngine.MonoBehaviour>())
        {
            var info = new PhotonMessageInfo(sender, Time.time, this);
            for (var type = script.GetType(); type != null && type != typeof(UnityEngine.MonoBehaviour); type = type.BaseType)
                foreach (var m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != methodName || m.GetCustomAttribute<PunRPC>() == null) continue;
                    var args = Arguments(m.GetParameters(), parameters, info);
                    if (args == null) continue;
                    found = true;
                    try { m.Invoke(script, args); }
                    catch (TargetInvocationException e) { Engine.Report(e.InnerException); }
                }
        }
        if (!found)
            Debug.LogError("PhotonView with ID " + viewID + " has no [PunRPC] method \"" + methodName + "\" that takes " + parameters.Length + " argument(s)");
    }

    static object[] Arguments(ParameterInfo[] formal, object[] actual, PhotonMessageInfo info)
    {
        if (formal.Length == 1 && formal[0].ParameterType == typeof(object[])) return new object[] { actual };
        var args = actual.ToList();
        if (formal.Length == actual.Length + 1 && formal[formal.Length - 1].ParameterType == typeof(PhotonMessageInfo)) args.Add(info);
        if (formal.Length != args.Count) return null;
        for (int i = 0; i < formal.Length; i++)
        {
            var t = formal[i].ParameterType;
            if (args[i] == null ? t.IsValueType : !t.IsInstanceOfType(args[i])) return null;
        }
        return args.ToArray();
    }
}

/// <summary>Sends its transform to the other players; here they are played by the server, so it only holds enabled.</summary>
public class PhotonTransformView : UnityEngine.MonoBehaviour { }
