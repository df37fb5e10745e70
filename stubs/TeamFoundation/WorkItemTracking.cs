// Stand-in for the Team Foundation Server 2010 work item tracking client: the team projects, their work
// item types and work items are read from server.xml in the data folder (TFS_STORE). Not Microsoft's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public delegate void MetadataChangeEventHandler(object sender, MetadataEventArgs e);
    public delegate void ImportEventHandler(object sender, ImportEventArgs e);

    public class MetadataEventArgs : EventArgs
    {
        public string MetadataChangeFlags { get; private set; }
    }

    public class ImportEventArgs : EventArgs
    {
        public string Message { get; private set; }
    }

    public class ProjectCollection : List<Project>
    {
        public Project this[string name]
        {
            // A name that is not found throws InvalidOperationException from First. The real
            // collection throws DeniedOrNotExistException instead.
            get { return this.First(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)); }
        }
    }

    public class WorkItemTypeCollection : List<WorkItemType> { }

    public class WorkItemCollection : List<WorkItem> { }

    public class AllowedValuesCollection : List<string> { }

    public class FieldDefinitionCollection : Dictionary<string, FieldDefinition>
    {
        public FieldDefinitionCollection() : base(StringComparer.OrdinalIgnoreCase) { }
    }

    public class FieldDefinition
    {
        public AllowedValuesCollection AllowedValues { get; } = new AllowedValuesCollection();
    }

    public class Project
    {
        internal Project(XElement project)
        {
            Name = (string)project.Attribute("name");
            WorkItemTypes = new WorkItemTypeCollection();
            WorkItemTypes.AddRange(project.Elements("type").Select(t => new WorkItemType(t)));
            WorkItems = project.Elements("workitem").Select(w => new WorkItem(this, w)).ToList();
        }

        public string Name { get; private set; }
        public WorkItemTypeCollection WorkItemTypes { get; private set; }
        internal List<WorkItem> WorkItems { get; private set; }
    }

    public class WorkItemType
    {
        internal WorkItemType(XElement type)
        {
            Name = (string)type.Attribute("name");
            FieldDefinition state = new FieldDefinition();
            state.AllowedValues.AddRange(type.Elements("state").Select(s => s.Value));
            // Only the State field is defined, with the states listed in server.xml. The real type
            // defines every field of the work item type.
            FieldDefinitions = new FieldDefinitionCollection { { "State", state } };
        }

        public string Name { get; private set; }
        public FieldDefinitionCollection FieldDefinitions { get; private set; }
    }

    public class WorkItem
    {
        internal WorkItem(Project project, XElement workItem)
        {
            Project = project;
            Id = (int)workItem.Attribute("id");
            Type = project.WorkItemTypes.First(t => t.Name == (string)workItem.Attribute("type"));
            Title = (string)workItem.Attribute("title");
            State = (string)workItem.Attribute("state");
            Reason = (string)workItem.Attribute("reason");
        }

        /// <summary>
        /// Every property is read-only here and there is no Save. The real WorkItem lets its fields
        /// be edited and saved.
        /// </summary>
        public int Id { get; private set; }
        public string Title { get; private set; }
        public WorkItemType Type { get; private set; }
        public string State { get; private set; }
        public string Reason { get; private set; }
        internal Project Project { get; private set; }
    }

    public class WorkItemStore
    {
        /// <summary>
        /// Only these three fields can be named in a where clause; any other field throws
        /// KeyNotFoundException, while real WIQL accepts any field.
        /// </summary>
        private static readonly Dictionary<string, Func<WorkItem, string>> fields = new Dictionary<string, Func<WorkItem, string>>(StringComparer.OrdinalIgnoreCase)
        {
            { "System.TeamProject", w => w.Project.Name },
            { "System.WorkItemType", w => w.Type.Name },
            { "System.State", w => w.State }
        };

        internal WorkItemStore(TeamFoundationServer server)
        {
            TeamFoundationServer = server;
        }

        public TeamFoundationServer TeamFoundationServer { get; private set; }

        /// <summary>
        /// The stub never raises these events. The real store raises MetadataChanged when the
        /// server's metadata changes.
        /// </summary>
        public event MetadataChangeEventHandler MetadataChanged;
        public event ImportEventHandler ImportEventHandler;

        public ProjectCollection Projects
        {
            get
            {
                ProjectCollection projects = new ProjectCollection();
                // Every read reloads server.xml and builds new objects, where the real store keeps
                // one cached collection.
                projects.AddRange(ServerStore.Load(TeamFoundationServer.Name).Root.Elements("project").Select(p => new Project(p)));
                return projects;
            }
        }

        public WorkItem GetWorkItem(int id)
        {
            WorkItem workItem = Projects.SelectMany(p => p.WorkItems).FirstOrDefault(w => w.Id == id);
            if (workItem == null) throw new TeamFoundationServerException("The work item " + id + " does not exist.");
            return workItem;
        }

        /// <summary>Evaluates "Select … from WorkItem [where [field] = @parameter AND …]".</summary>
        public WorkItemCollection Query(string wiql, IDictionary<string, object> parameters)
        {
            IEnumerable<WorkItem> workItems = Projects.SelectMany(p => p.WorkItems);
            string[] query = Regex.Split(wiql, @"\bwhere\b", RegexOptions.IgnoreCase);
            if (query.Length > 1)
            {
                foreach (string clause in Regex.Split(query[1], @"\band\b", RegexOptions.IgnoreCase))
                {
                    Match comparison = Regex.Match(clause, @"\[(.+)\]\s*=\s*@(\w+)");
                    Func<WorkItem, string> field = fields[comparison.Groups[1].Value];
                    string value = Convert.ToString(parameters[comparison.Groups[2].Value]);
                    workItems = workItems.Where(w => value.Equals(field(w), StringComparison.OrdinalIgnoreCase));
                }
            }
            WorkItemCollection result = new WorkItemCollection();
            result.AddRange(workItems);
            return result;
        }
    }
}

namespace Microsoft.TeamFoundation.WorkItemTracking.Controls
{
    /// <summary>The work item form; nothing opens it here.</summary>
    public class WorkItemFormControl : Control
    {
        public WorkItem Item { get; set; }
        public bool ReadOnly { get; set; }
    }
}
