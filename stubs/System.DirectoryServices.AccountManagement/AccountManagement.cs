// Stand-in for Windows' domain and account directory (System.DirectoryServices.AccountManagement), for runs under Mono.
// The machine context is this machine's own accounts: users from /etc/passwd, groups from /etc/group.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType { Machine = 0, Domain = 1 }

    public class PrincipalServerDownException : Exception
    {
        public PrincipalServerDownException(string message) : base(message) { }
    }

    public class PrincipalContext
    {
        public PrincipalContext(ContextType contextType)
        {
            if (contextType == ContextType.Domain) throw new PrincipalServerDownException("No domain server can be reached.");
        }
    }

    public class Principal
    {
        internal Principal(SecurityIdentifier sid) { Sid = sid; }

        public SecurityIdentifier Sid { get; private set; }
    }

    public class UserPrincipal : Principal
    {
        private static readonly string[] AdminGroups = { "sudo", "wheel", "admin" };
        private readonly string _name, _gid;

        private UserPrincipal(string[] passwd) : base(new SecurityIdentifier("S-1-22-1-" + passwd[2]))
        {
            _name = passwd[0];
            _gid = passwd[3];
        }

        /// <summary>Null when /etc/passwd has no such user; a "DOMAIN\" prefix is ignored.</summary>
        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            // The context is ignored here; the real FindByIdentity searches the store that the
            // context names.
            string name = identityValue.Substring(identityValue.LastIndexOf('\\') + 1);
            string[] passwd = File.ReadLines("/etc/passwd").Select(l => l.Split(':')).FirstOrDefault(f => f.Length > 3 && f[0] == name);
            return passwd == null ? null : new UserPrincipal(passwd);
        }

        /// <summary>The primary group and every group that lists the user as a member.</summary>
        public PrincipalSearchResult<Principal> GetAuthorizationGroups()
        {
            // Groups come back as plain Principal objects carrying only a SID, with gid 0 and
            // sudo, wheel or admin mapped to Administrators; the real method returns group
            // principals, and Principal is abstract there.
            return new PrincipalSearchResult<Principal>(File.ReadLines("/etc/group").Select(l => l.Split(':'))
                .Where(f => f.Length > 3 && (f[2] == _gid || f[3].Split(',').Contains(_name)))
                .Select(f => new Principal(GroupSid(f[2], AdminGroups.Contains(f[0])))).ToList());
        }

        private static SecurityIdentifier GroupSid(string gid, bool adminGroup)
        {
            return new SecurityIdentifier(gid == "0" || adminGroup ? "S-1-5-32-544" : "S-1-22-2-" + gid);
        }
    }

    public class PrincipalSearchResult<T> : IEnumerable<T>
    {
        private readonly IEnumerable<T> _results;

        internal PrincipalSearchResult(IEnumerable<T> results) { _results = results; }

        public IEnumerator<T> GetEnumerator() { return _results.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
