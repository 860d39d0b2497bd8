/*
 * Checks for updates and hands the result to a callback; NoUpdate takes a version string.
 */
using System;

namespace SYRELIX.services
{
    public interface IUpdateService
    {
        void CheckForUpdate(Action<UpdateInfo> callBack);

        void NoUpdate(string version);
    }
}
