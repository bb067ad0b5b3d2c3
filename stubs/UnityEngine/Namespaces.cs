// Stand-in for Unity namespaces the game imports (SceneManagement, Assertions, Networking, Analytics, Experimental.Director).
namespace UnityEngine.SceneManagement
{
    // Imported by GameManager and HostingServer; nothing in it is called.
    public static class SceneManager { }
}

namespace UnityEngine.Assertions
{
    // Imported by two effect scripts; nothing in it is called.
    public static class Assert { }
}

namespace UnityEngine.Networking
{
    // Imported by HostingServer; nothing in it is called.
    public class UnityWebRequest { }
}

namespace UnityEngine.Analytics
{
    // Imported by HostingServer; nothing in it is called.
    public static class Analytics { }
}

namespace UnityEngine.Experimental.Director
{
    // Unity 5.x base of Animator, where Animator.Stop() comes from.
    public class DirectorPlayer : UnityEngine.Behaviour
    {
        internal string m_State;
        public void Stop() { m_State = null; }
    }
}
