// Stand-in for the MRGS SDK's MRGSUsers: the service's local list of registered users and the authorized one.
using System.Collections.Generic;

namespace MRGS
{
    public class MRGSUsers
    {
        private static MRGSUsers _instance;
        private readonly List<MRGSUser> _users = new List<MRGSUser>();
        private MRGSUser _currentUser;

        public static MRGSUsers getInstance()
        {
            return _instance ?? (_instance = new MRGSUsers());
        }

        public MRGSUser getCurrentUser()
        {
            return _currentUser;
        }

        public void removeAllUsers()
        {
            _users.Clear();
            _currentUser = null;
        }

        public void registerUserWithId(string userId)
        {
            if (_users.Find(user => user.UserId == userId) == null)
                _users.Add(new MRGSUser { UserId = userId });
        }

        public bool authorizeUserWithId(string userId)
        {
            var user = _users.Find(item => item.UserId == userId);
            if (user == null)
                return false;
            _currentUser = user;
            return true;
        }
    }
}
