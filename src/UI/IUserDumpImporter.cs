/*
 * Lists a user's dumps through a callback, and imports or exports a named dump by user id.
 */
using System;
using System.Collections.Generic;

namespace UI
{
    public interface IUserDumpImporter
    {
        void GetAllDumps(int uid, Action<List<string>> onSuccess);
        void Import(string dumpName, int uid);
        void Export(string dumpName, int uid);
    }
}
