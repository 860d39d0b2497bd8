/*
 * Unlocks protected content by password; Unlocked reports an integer, AlwaysExpert a flag.
 */
using System;

namespace SYRELIX.services.Interfaces
{
    public interface ILockedContentService
    {
        bool Unlock(String plainTextPassowrdToCheck);
        Int32 Unlocked { get; }
        bool AlwaysExpert { get; }
    }
}
