// Small replacement for PUN's PhotonView and PhotonStream (not PUN itself), written from the calls in
// src/: a networked object's ID and owner, its RPCs, and the values its owner streams to the others.
using System.Collections.Generic;
using UnityEngine;

public class PhotonView : MonoBehaviour
{
    public int viewID;
    public PhotonPlayer owner;

    public bool isMine => owner == PhotonNetwork.player;

    /// <summary>PhotonTargets.All runs the method here at once, then on every other client's copy.</summary>
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        gameObject.Send(methodName, parameters);
        PhotonNetwork.SendRpc(viewID, methodName, parameters);
    }

    private void OnDestroy()
    {
        PhotonNetwork.views.Remove(viewID);
    }
}

public class PhotonStream
{
    internal readonly List<object> data;
    int next;

    public PhotonStream(bool isWriting, List<object> data)
    {
        this.isWriting = isWriting;
        this.data = data;
    }

    public bool isWriting { get; }

    public void SendNext(object value) => data.Add(value);

    public object ReceiveNext() => data[next++];
}
