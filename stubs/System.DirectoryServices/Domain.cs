// Stand-in for Windows' domain and account directory (System.DirectoryServices), for runs under Mono.
// This machine joins no Windows domain, so asking for it throws, as on a Windows machine outside a domain.
using System;

namespace System.DirectoryServices.ActiveDirectory
{
    public class ActiveDirectoryObjectNotFoundException : Exception
    {
        public ActiveDirectoryObjectNotFoundException(string message) : base(message) { }
    }

    public class Domain
    {
        public static Domain GetComputerDomain()
        {
            throw new ActiveDirectoryObjectNotFoundException("This computer is not joined to a domain.");
        }
    }
}
