/*
 * Measures round-trip time to a server. Create makes a GameObject carrying a Pinger. Ping starts a
 * coroutine that strips the port, starts a Photon ping and a stopwatch, and polls each frame until
 * done. time is -1 before any Ping and 0 while running. Once the ping finishes it holds the
 * elapsed milliseconds on success or int.MaxValue on failure.
 */
using System.Collections;
using System.Diagnostics;
using ExitGames.Client.Photon;
using UnityEngine;

public struct RegionServerPing
{
    public string RegionCode;
    public string IPAddressAndPort;
    public int Ping;

    public string GetIPAddress ()
    {
        int indexOfPort = IPAddressAndPort.IndexOf (':');
        // The length expression reduces to indexOfPort, so "host:5055" gives "host". Without a
        // colon IndexOf returns -1 and Substring throws ArgumentOutOfRangeException.
        return IPAddressAndPort.Substring (0, IPAddressAndPort.Length - (IPAddressAndPort.Length - indexOfPort));
    }
}

public class Pinger : MonoBehaviour
{
    /// <summary>
    /// Shared counter that gives each Pinger object a distinct name.
    /// </summary>
    static int instanceID = 0;

    PhotonPing pinger;
    Stopwatch stopwatch;
    int _time = -1;
    /// <summary>
    /// True only after a ping has been started and has finished.
    /// </summary>
    public bool isDone { get { return pinger != null && pinger.Done (); } }
    public int time { get { return _time; } }

    public static Pinger Create ()
    {
        var go = new GameObject ();
        return go.AddComponent<Pinger> ();
    }

    public void Ping (string address)
    {
        _time = 0;
        StartCoroutine (PingAndWait (address));
    }

    void Awake ()
    {
        gameObject.name = "Pinger" + "-" + instanceID;
        instanceID++;
    }

    void OnResult (int time)
    {

    }

    void OnDestroy ()
    {
        if (pinger != null)
        {
            pinger.Dispose ();
        }
    }

    IEnumerator PingAndWait (string address)
    {
        //strip the address of the port num
        int indexOfPort = address.LastIndexOf (':');

        address = address.Substring (0, address.Length - (address.Length - indexOfPort));


        if (stopwatch == null)
        {
            stopwatch = new Stopwatch ();
        }

        if (pinger == null)
        {
            // The PingMono and stopwatch are reused across Ping calls on the same object.
            pinger = new PingMono ();
        }
       
        stopwatch.Reset ();
        stopwatch.Start ();
        pinger.StartPing (address);
        while (!pinger.Done ())
        {
            yield return null;
        }

        if(pinger.Successful)
        {
            // Elapsed time includes waiting until the frame in which Done is observed, so
            // resolution is bounded by frame time.
            _time = (int)stopwatch.ElapsedMilliseconds;
        }
        else
        {
            _time = int.MaxValue;
        }

    }

}
