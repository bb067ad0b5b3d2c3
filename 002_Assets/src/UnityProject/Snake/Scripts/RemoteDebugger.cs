/*
 * Decodes one debug command from a network stream. The first value is a byte operation code,
 * followed by that operation's fields. It draws a box or an arrow for a duration, or logs a
 * string. Custom and unrecognised codes read nothing further.
 */
using ExitGames.Client.Photon;
using Ralradex.Snake;
using UnityEngine;

public class RemoteDebugger
{
    public static void ProcessDebugEvent (NetStream readStream)
    {
        // The boxed value must be a byte to unbox, then it is converted to the enum.
        DebuggerOperations operation = (DebuggerOperations)((byte)readStream.ReadNext ());
        switch (operation)
        {
            case DebuggerOperations.DrawBox:
                HandleDrawBox (readStream);
                break;
            case DebuggerOperations.DrawArrow:
                HandleDrawArrow (readStream);
                break;
            case DebuggerOperations.Log:
                Debug.Log ((string)readStream.ReadNext ());
                break;
            case DebuggerOperations.Custom:
                break;
        }
    }

    static void HandleDrawBox (NetStream readStream)
    {
        Vector3 position = readStream.ReadVector3 ();
        Vector3 extents = readStream.ReadVector3 ();
        Color color = readStream.ReadColor ();
        // Fields are read as position, extents, colour, duration, which must match the sender's
        // write order.
        float time = (float)readStream.ReadNext ();
        DebugExtension.DebugLocalCube (Matrix4x4.identity, extents, color, position, time, true);
    }
    static void HandleDrawArrow (NetStream readStream)
    {
        // C# evaluates arguments left to right, so the stream order is first vector, second
        // vector, colour, duration.
        DebugExtension.DebugArrow (readStream.ReadVector3 (), readStream.ReadVector3 (), readStream.ReadColor (), (float)readStream.ReadNext (), true);
    }
}
