/*
 * Tracks which access level is unlocked by checking a password against two stored salted SHA-256
 * hashes, first the authorized user's and then the expert's. A match sets the level, publishes
 * PasswordAcceptedEvent and logs the mode. Any other input returns the state to locked. A
 * DisconnectEvent subscription also resets the state to locked, and the finalizer removes that
 * subscription.
 */
namespace SYRELIX.services
{
    using System;
    using System.Linq.Expressions;
    using System.Security.Cryptography;
    using SYRELIX.infrastructure;
    using SYRELIX.services.Enums;
    using SYRELIX.services.Events;
    using SYRELIX.services.Interfaces;
    using Microsoft.Practices.Prism.Events;

    public class LockedContentService : ILockedContentService
    {
        private const int _defaultState = (int)LockedContent.Locked;

        private static readonly string passwordSalt = "<PASSWORD_SALT>"; // Salt prepended to the authorized user password
        private static readonly string passwordHash = "<PASSWORD_HASH>"; // Hash of salted password for authorized user
        private static readonly string expertSalt = "<EXPERT_SALT>"; // Salt prepended to the expert password
        private static readonly string expertHash = "<EXPERT_HASH>"; // Hash of salted password for expert

        private readonly IEventAggregator _eventAggregator;
        private readonly ILoggerService _loggerService;
        /// <summary>
        /// Holds a LockedContent value as an int, read through Unlocked.
        /// </summary>
        private int _unlocked = _defaultState;

        // Default constructor
        public LockedContentService(IEventAggregator eventAggregator, ILoggerService loggerService)
        {
            Watcher.AssertNotNull(() => eventAggregator);
            Watcher.AssertNotNull(() => loggerService);

            this._eventAggregator = eventAggregator;
            this._loggerService = loggerService;

            // Resets the level on each disconnect, so the password must be entered again after
            // reconnecting.
            this._eventAggregator.GetEvent<DisconnectEvent>().Subscribe(this.DisconnectEventHandler);
        }

        private void DisconnectEventHandler(string action)
        {
            this._unlocked = _defaultState;
        }

        /// <summary>
        /// Compares the supplied password with the hashed-and-salted version of the password previously stored.  If they
        /// compare, returns true
        /// </summary>
        /// <param name="plainTextPasswordToCheck">The plain-text password which is to be checked</param>
        /// <returns> True if successfully unlocked, false otherwise </returns>
        public bool Unlock(string plainTextPasswordToCheck)
        {
            SHA256 sha256 = SHA256.Create();
            string plainPasswordHash = "";
            string plainExpertHash = "";

            // The salt goes in front of the password. The same input is hashed twice, once with
            // each role's own salt.
            string saltedPasswordToCheck = passwordSalt + plainTextPasswordToCheck;
            // ASCII encoding turns any non-ASCII character into '?', so such passwords hash as if
            // that character were a question mark.
            byte[] saltedPasswordToCheckBytes = System.Text.Encoding.ASCII.GetBytes(saltedPasswordToCheck);
            byte[] passwordHashBytes = sha256.ComputeHash(saltedPasswordToCheckBytes);

            string saltedExpertToCheck = expertSalt + plainTextPasswordToCheck;
            byte[] saltedExpertToCheckBytes = System.Text.Encoding.ASCII.GetBytes(saltedExpertToCheck);
            byte[] expertHashBytes = sha256.ComputeHash(saltedExpertToCheckBytes);

            // Builds uppercase hex with two digits per byte, so 32 hash bytes give 64 characters;
            // for example, byte 0x0A becomes "0A".
            foreach (var c in passwordHashBytes)
            {
                plainPasswordHash += c.ToString("X2");
            }

            foreach (var c in expertHashBytes)
            {
                plainExpertHash += c.ToString("X2");
            }

            // Both sides are uppercased, so the stored hash may be in either case. The authorized
            // check runs first, so a password matching both hashes yields AuthorizedUser.
            if (plainPasswordHash.ToUpper() == passwordHash.ToUpper())
            {
                this._unlocked = (int)LockedContent.AuthorizedUser;
                this._eventAggregator.GetEvent<PasswordAcceptedEvent>().Publish("");
                this._loggerService.LogData("Authorized mode enabled", null, LogDestination.Normal, null);
                return true;
            }
            else if (plainExpertHash.ToUpper() == expertHash.ToUpper())
            {
                this._unlocked = (int)LockedContent.Expert;
                this._eventAggregator.GetEvent<PasswordAcceptedEvent>().Publish("");
                this._loggerService.LogData("Expert mode enabled", null, LogDestination.Normal, null);
                return true;
            }
            else
            {
                // A wrong password drops any level already unlocked back to locked.
                this._unlocked = _defaultState;
                return false;
            }
        }

        public int Unlocked
        {
            get
            {
                return this._unlocked;
            }
        }

        /// <summary>
        /// Always false here, so expert access is granted only through Unlock.
        /// </summary>
        public bool AlwaysExpert
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~LockedContentService()
        {
            // Removes the disconnect subscription when the object is finalized.
            this._eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(this.DisconnectEventHandler);
        }
    }
}
