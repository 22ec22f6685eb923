// Stand-in for Photon PUN (classic), which cannot be had here: only the members the weapon calls.
// This one process stands for every client: PhotonNetwork.SyncViews passes what each owned view
// writes to the views of the same viewID that are not owned.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }
}

public class PhotonView : Component
{
    public bool isMine;
    public int viewID;
}

public struct PhotonMessageInfo
{
}

public class PhotonStream
{
    public readonly bool isWriting;
    private readonly List<object> values;
    private int next;

    internal PhotonStream(bool isWriting, List<object> values)
    {
        this.isWriting = isWriting;
        this.values = values;
    }

    public void SendNext(object obj)
    {
        values.Add(obj);
    }

    public object ReceiveNext()
    {
        return values[next++];
    }
}

public static class PhotonNetwork
{
    /// <summary>
    /// Creates the prefab registered under that name in Resources, in this process.
    /// </summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
    {
        return Object.Instantiate(Resources.Load(prefabName) as GameObject, position, rotation);
    }

    /// <summary>
    /// For each owned view, its object's components write through OnPhotonSerializeView, and
    /// every not-owned view with the same viewID reads that stream through its own components.
    /// </summary>
    public static void SyncViews()
    {
        List<PhotonView> views = Engine.objects.SelectMany(g => g.components.OfType<PhotonView>()).ToList();
        foreach (PhotonView owned in views.Where(v => v.isMine))
        {
            List<object> sent = new List<object>();
            Serialize(owned, new PhotonStream(true, sent));
            foreach (PhotonView copy in views.Where(v => !v.isMine && v.viewID == owned.viewID))
                Serialize(copy, new PhotonStream(false, sent));
        }
    }

    static void Serialize(PhotonView view, PhotonStream stream)
    {
        foreach (Component c in view.gameObject.components.ToList())
            Engine.Send(c, "OnPhotonSerializeView", stream, new PhotonMessageInfo());
    }
}
