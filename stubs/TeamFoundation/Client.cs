// Stand-in for the Team Foundation Server 2010 client library (Microsoft.TeamFoundation.Client):
// the server is the data folder named by TFS_STORE, see ServerStore. Not Microsoft's code.
using System;
using System.Collections.Generic;
using System.Net;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation.Client
{
    public interface ICredentialsProvider
    {
        ICredentials GetCredentials(Uri uri);
    }

    /// <summary>Shows no dialog: sign-in is not rebuilt, the current user is taken.</summary>
    public class UICredentialsProvider : ICredentialsProvider
    {
        public ICredentials GetCredentials(Uri uri)
        {
            return CredentialCache.DefaultCredentials;
        }
    }

    public class TeamFoundationServer : IDisposable
    {
        private readonly ICredentials credentials;
        private bool disposed;

        public TeamFoundationServer(string url, ICredentials credentials)
        {
            Name = url;
            this.credentials = credentials;
        }

        public TeamFoundationServer(string url, ICredentialsProvider provider)
            : this(url, provider.GetCredentials(new Uri(url)))
        {
        }

        public string Name { get; private set; }

        public string AuthenticatedUserName
        {
            get
            {
                NetworkCredential credential = credentials as NetworkCredential;
                // Without a NetworkCredential that carries a user name, the stub reports the local
                // Windows user name, with no domain. The real property gives the account name the
                // server authenticated.
                return credential != null && !string.IsNullOrEmpty(credential.UserName) ? credential.UserName : Environment.UserName;
            }
        }

        /// <summary>Fails as for a server that can't be reached when TFS_STORE holds no data.</summary>
        public void Authenticate()
        {
            if (disposed) throw new ObjectDisposedException(Name);
            ServerStore.Load(Name);
        }

        public void Dispose()
        {
            disposed = true;
        }

        public object GetService(Type serviceType)
        {
            // Each call reloads the store and returns a new service object, whereas the real
            // server caches one instance per service type.
            Authenticate();
            if (serviceType == typeof(VersionControlServer)) return new VersionControlServer(this);
            if (serviceType == typeof(WorkItemStore)) return new WorkItemStore(this);
            if (serviceType == typeof(IBuildServer)) return new BuildServer(this);
            if (serviceType == typeof(IGroupSecurityService)) return new GroupSecurityService(this);
            if (serviceType == typeof(ICommonStructureService)) return new CommonStructureService(this);
            return null;
        }
    }

    public static class TeamFoundationServerFactory
    {
        private static readonly Dictionary<string, TeamFoundationServer> servers = new Dictionary<string, TeamFoundationServer>(StringComparer.OrdinalIgnoreCase);

        public static TeamFoundationServer GetServer(string url)
        {
            TeamFoundationServer server;
            if (!servers.TryGetValue(url, out server))
                servers[url] = server = new TeamFoundationServer(url, (ICredentials)null);
            return server;
        }
    }
}
