/*
 * Runs a set of registered objects from one Update method: each Update calls UpdateLogic on every
 * registered object. Register and UnRegister are static and reach the set through Instance.
 * Because a HashSet is used, registering the same object twice has no extra effect and the call
 * order is unspecified.
 */
using System.Collections.Generic;
using Network.AI;

namespace Common
{
    public sealed class UpdateManager : Singleton<UpdateManager>
    {
        private readonly HashSet<IUpdatable> _updateables = new HashSet<IUpdatable>();

        public static void Register(IUpdatable updateable)
        {
            Instance.RegisterInternal(updateable);
        }

        public static void UnRegister(IUpdatable updateable)
        {
            Instance.UnRegisterInternal(updateable);
        }

        private void RegisterInternal(IUpdatable updateable)
        {
            _updateables.Add(updateable);
        }

        private void UnRegisterInternal(IUpdatable updateable)
        {
            _updateables.Remove(updateable);
        }

        private void Update()
        {
            // Registering or unregistering from inside UpdateLogic changes the set during this
            // loop, which makes the HashSet enumerator throw.
            foreach (var updateable in _updateables)
            {
                updateable.UpdateLogic();
            }
        }
    }
}
