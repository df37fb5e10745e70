// Stand-in for Visual Studio 2010's devenv, for its batch team project creation only:
// devenv /command "File.BatchNewTeamProject <settings file>" creates the team project that the settings
// file names on the stand-in server (TFS_STORE) and writes its log into LogFolder. Not Microsoft's code.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.VersionControl.Common;

XNamespace ns = "ProjectCreationSettingsFileSchema.xsd";
XElement settings = XElement.Load(args[1].Substring("File.BatchNewTeamProject ".Length));
Func<string, string> setting = name => (string)settings.Element(ns + name);
string project = setting("ProjectName");
Directory.CreateDirectory(setting("LogFolder"));
string log = Path.Combine(setting("LogFolder"), project + ".log");
try
{
    XDocument data = ServerStore.Load(setting("TFSName"));
    XElement template = data.Root.Elements("template").FirstOrDefault(t => (string)t.Attribute("name") == setting("ProcessTemplateName"));
    if (template == null)
        throw new InvalidOperationException("The process template " + setting("ProcessTemplateName") + " does not exist.");
    if (data.Root.Elements("project").Any(p => project.Equals((string)p.Attribute("name"), StringComparison.OrdinalIgnoreCase)))
        throw new InvalidOperationException("The team project " + project + " exists already.");

    string folder = VersionControlPath.GetLocalPath(ServerStore.Tree, "$/" + project);
    // Branching only copies the folder tree on disk. The real command creates a version control
    // branch that keeps the source's history.
    if (setting("SccCreateType") == "Branch")
        Copy(VersionControlPath.GetLocalPath(ServerStore.Tree, setting("SccBranchFromPath")), folder);
    else
        Directory.CreateDirectory(folder);

    data.Root.Add(new XElement("project", new XAttribute("name", project), new XAttribute("template", (string)template.Attribute("name")),
        new XAttribute("siteTitle", setting("ProjectSiteTitle")), new XAttribute("siteDescription", setting("ProjectSiteDescription")),
        template.Elements()));
    ServerStore.Save(data);
    File.WriteAllText(log, "Team project " + project + " created on " + setting("TFSName") + ".\n");
    return 0;
}
catch (Exception ex)
{
    File.WriteAllText(log, "Team project " + project + " not created: " + ex.Message + "\n");
    return 1;
}

static void Copy(string source, string target)
{
    Directory.CreateDirectory(target);
    foreach (string file in Directory.GetFiles(source))
        File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
    foreach (string folder in Directory.GetDirectories(source))
        Copy(folder, Path.Combine(target, Path.GetFileName(folder)));
}
