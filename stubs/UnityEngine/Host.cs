// Stand-in for Unity (not Unity's code): the host's part that Unity's player loop does, for example/ and tests/ only.
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        public static bool quit;

        // A new, empty scene.
        public static void Reset()
        {
            GameObject.scene.Clear();
            MonoBehaviour.routines.Clear();
            Physics.contacts.Clear();
            Networking.NetworkServer.lastId = 0;
            Time.now = 0;
            quit = false;
            Input.Hold();
            Input.ClearEdges();
        }

        // Takes the object out of the scene: a template that Instantiate copies.
        public static void Prefab(GameObject prefab)
        {
            GameObject.scene.Remove(prefab);
            foreach (Transform child in prefab.transform)
            {
                Prefab(child.gameObject);
            }
        }

        // The components of type T on the active objects of the scene.
        public static T[] Find<T>() => GameObject.InScene<T>();

        public static void Run(int frames)
        {
            for (int i = 0; i < frames && !quit; i++)
            {
                Frame();
            }
        }

        // One fixed step; objects made during it start in the next.
        public static void Frame()
        {
            GameObject[] objects = GameObject.scene.ToArray();
            foreach (MonoBehaviour b in Behaviours(objects).Where(b => !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }
            Send(objects, "FixedUpdate");
            Physics.Step(Time.fixedDeltaTime);
            Send(objects, "Update");
            MonoBehaviour.RunCoroutines();
            GameObject.scene.RemoveAll(g => g.destroyed);
            Time.now = System.Math.Round(Time.now / Time.fixedDeltaTime + 1) * Time.fixedDeltaTime;
            Input.ClearEdges();
        }

        static MonoBehaviour[] Behaviours(GameObject[] objects) =>
            objects.Where(g => g && g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b && b.enabled).ToArray();

        static void Send(GameObject[] objects, string message)
        {
            foreach (MonoBehaviour b in Behaviours(objects).Where(b => b.started))
            {
                Send(b, message);
            }
        }

        internal static void Send(GameObject target, string message, object argument)
        {
            foreach (MonoBehaviour b in Behaviours(new[] { target }))
            {
                Send(b, message, argument);
            }
        }

        // Message methods are private and found by name; what one throws is logged, as Unity does.
        static void Send(MonoBehaviour b, string message, params object[] arguments)
        {
            MethodInfo method = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                method?.Invoke(b, arguments);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }
    }
}
