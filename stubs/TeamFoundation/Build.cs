// Stand-in for the Team Foundation Server 2010 build client: a team project's builds are read from
// server.xml in the data folder (TFS_STORE). Not Microsoft's code.
using System;
using System.Linq;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Client;

namespace Microsoft.TeamFoundation.Build.Client
{
    /// <summary>
    /// The library's BuildStatus is a flags enum with None, All and power-of-two values; this stub
    /// has only the six statuses, numbered 0 to 5 in alphabetical order.
    /// </summary>
    public enum BuildStatus { Failed, InProgress, NotStarted, PartiallySucceeded, Stopped, Succeeded }

    public interface IBuildServer
    {
        TeamFoundationServer TeamFoundationServer { get; }
        IBuildDetail[] QueryBuilds(string teamProject);
    }

    public interface IBuildDetail
    {
        BuildAgent BuildAgent { get; }
        BuildDefinition BuildDefinition { get; }
        bool BuildFinished { get; }
        DateTime FinishTime { get; }
        string BuildNumber { get; }
        IBuildServer BuildServer { get; }
        BuildStatus Status { get; }
    }

    public class BuildAgent
    {
        public string Name { get; internal set; }
    }

    public class BuildDefinition
    {
        public string Name { get; internal set; }
    }

    internal class BuildServer : IBuildServer
    {
        internal BuildServer(TeamFoundationServer server)
        {
            TeamFoundationServer = server;
        }

        public TeamFoundationServer TeamFoundationServer { get; private set; }

        public IBuildDetail[] QueryBuilds(string teamProject)
        {
            return ServerStore.Project(ServerStore.Load(TeamFoundationServer.Name), teamProject).Elements("build").Select(b => new BuildDetail(this, b)).ToArray();
        }
    }

    internal class BuildDetail : IBuildDetail
    {
        internal BuildDetail(IBuildServer server, XElement build)
        {
            BuildServer = server;
            BuildAgent = new BuildAgent { Name = (string)build.Attribute("agent") };
            BuildDefinition = new BuildDefinition { Name = (string)build.Attribute("definition") };
            BuildNumber = (string)build.Attribute("number");
            Status = (BuildStatus)Enum.Parse(typeof(BuildStatus), (string)build.Attribute("status"));
            FinishTime = (DateTime?)build.Attribute("finishTime") ?? DateTime.MinValue;
        }

        public BuildAgent BuildAgent { get; private set; }
        public BuildDefinition BuildDefinition { get; private set; }
        public string BuildNumber { get; private set; }
        public IBuildServer BuildServer { get; private set; }
        public BuildStatus Status { get; private set; }
        public DateTime FinishTime { get; private set; }

        public bool BuildFinished
        {
            get { return Status != BuildStatus.InProgress && Status != BuildStatus.NotStarted; }
        }
    }
}
