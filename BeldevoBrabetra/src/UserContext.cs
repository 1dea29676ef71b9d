/*
 * Identifies users by an integer ID held as the name of the thread's current principal. Static
 * helpers read that ID, build a GenericPrincipal in the single role Users, or fall back to user 0.
 * An instance saves the current principal when it is constructed and puts it back on Dispose, so a
 * using block can switch users and then restore the previous one.
 */
using System;
using System.Security.Principal;
using System.Threading;

namespace Beldevo.Brabetra
{
    public class UserContext : IDisposable
    {
        public static int UserID()
        {
            IPrincipal principal = Thread.CurrentPrincipal;
            if (principal == null) return 0; // null principal, default
            int id;
            // A non-numeric name leaves id at 0, the same result as user 0.
            int.TryParse(principal.Identity.Name, out id);
            return id;
        }

        public static IPrincipal Create(int userID)
        {
            string name = userID.ToString();
            return new GenericPrincipal(new GenericIdentity(name), new[] { "Users" });
        }

        public static IPrincipal UserOrDefault()
        {
            IPrincipal principal = Thread.CurrentPrincipal;
            return principal != null ? principal : Create(0);
        }

        /// <summary>
        /// Records user 0 as Principal but, unlike the public constructors, does not install it on
        /// the thread; Dispose still restores the saved principal.
        /// </summary>
        public static UserContext Default()
        {
            return new UserContext
            {
                Principal = Create(0) // default user
            };
        }

        protected UserContext()
        {
            Saved = Thread.CurrentPrincipal;
        }

        public UserContext(IPrincipal principal) : this()
        {
            Principal = principal;
            Thread.CurrentPrincipal = principal;
        }

        public UserContext(int userID)
            : this(Create(userID))
        {

        }

        public IPrincipal Principal { get; private set; }
        public IPrincipal Saved { get; private set; }

        public void Dispose()
        {
            Principal = null;
            Thread.CurrentPrincipal = Saved;
        }
    }
    
}
