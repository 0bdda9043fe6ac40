/*
 * Runs the eaCommand program in-process through its assembly entry point, captures what it prints,
 * and checks that output together with the project file, which uses the EA stub's plain XML. The
 * constructor gives each test a fresh temporary folder and Dispose deletes it. MakeFile and PathOf
 * place inputs and outputs inside that folder. PackageIn and ElementNames read the saved project
 * back so packages, elements and diagrams can be inspected. The tests cover help text, new and
 * existing projects, file and directory imports with filters, a registry option, diagrams, the
 * HTML report and parameter errors.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace LL.EnterpriseArchitect.eaCommand.Tests
{
  // One class: the tests share the console and the registry, so they run one after another.
  public class JobTests : IDisposable
  {
    #region Attributes
    /// <summary>
    /// The GUID keeps runs apart, and xUnit creates a new class instance for each test, so every
    /// test gets its own folder.
    /// </summary>
    private string _dir = Path.Combine(Path.GetTempPath(), "eaCommandTests_" + Guid.NewGuid().ToString("N"));
    #endregion

    #region Helpers
    public JobTests()
    {
      Directory.CreateDirectory(_dir);
    }

    public void Dispose()
    {
      Directory.Delete(_dir, true);
    }

    private string PathOf(string name)
    {
      return Path.Combine(_dir, name);
    }

    /// <summary>
    /// Missing subfolders are created first, so names like one/sub/C.cs work; the content is a
    /// fixed line because the stub's import never reads it.
    /// </summary>
    private string MakeFile(string name)
    {
      string path = PathOf(name);
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      File.WriteAllText(path, "class X {}");
      return path;
    }

    /// <summary>
    /// Main receives args as its single string-array argument. Console.Out is restored in finally
    /// so that a run which throws does not leave the output redirected.
    /// </summary>
    private static string Run(params string[] args)
    {
      TextWriter console = Console.Out;
      StringWriter output = new StringWriter();
      Console.SetOut(output);
      try
      {
        typeof(EnterpriseArchitect).Assembly.EntryPoint.Invoke(null, new object[] { args });
      }
      finally
      {
        Console.SetOut(console);
      }
      return output.ToString();
    }

    /// <summary>
    /// Single throws unless exactly one package in the whole tree has this name, so each test uses
    /// distinct package names.
    /// </summary>
    private XElement PackageIn(string project, string name)
    {
      return XDocument.Load(PathOf(project)).Descendants("package").Single(p => (string)p.Attribute("name") == name);
    }

    /// <summary>
    /// Names are sorted so comparisons do not depend on the order in which files were found.
    /// </summary>
    private static string[] ElementNames(XElement package)
    {
      return package.Elements("element").Select(e => (string)e.Attribute("name")).OrderBy(n => n).ToArray();
    }
    #endregion

    #region Tests
    [Fact]
    public void HelpIsPrintedWithoutArgumentsAndForHelpOptions()
    {
      Assert.Contains("---LL.EnterpriseArchitect.eaCommand---", Run());
      Assert.Contains("-nodiagrams", Run("/?"));
    }

    [Fact]
    public void NewProjectImportsFilesIntoNamedPackage()
    {
      string missing = PathOf("Missing.cs");
      // The missing file is never created, so its import fails and is reported while A and B still
      // go in; -l sets Java for both regardless of their extensions.
      string output = Run("-p", PathOf("new/Test.eap"), "-f", MakeFile("A.cs"), MakeFile("B.java"), missing,
        "-t", PathOf("report"), "-pn", "Pkg", "-l", "Java");

      Assert.Contains("Create new EA project @" + PathOf("new/Test.eap"), output);
      Assert.Contains("Cannot import file " + missing, output);
      XElement package = PackageIn("new/Test.eap", "Pkg");
      // The named package sits under eaCommand, a root model: the root's parent is the project
      // element, whose own parent is null.
      Assert.Equal("eaCommand", (string)package.Parent.Attribute("name"));
      Assert.Null(package.Parent.Parent.Parent);
      Assert.Equal(new[] { "A", "B" }, ElementNames(package));
      Assert.All(package.Elements("element"), e => Assert.Equal("Java", (string)e.Attribute("language")));
    }

    [Fact]
    public void ExistingProjectGetsNewPackageBesideEarlierOnes()
    {
      Run("-p", PathOf("Test.eap"), "-f", MakeFile("A.cs"), "-t", PathOf("report"), "-pn", "First");
      // This run omits -pn, so the program chooses the package name itself, with the prefix
      // checked below.
      string output = Run("-p", PathOf("Test.eap"), "-f", MakeFile("B.cs"), "-t", PathOf("report"));

      Assert.Contains("Open EA project @" + PathOf("Test.eap"), output);
      XElement root = XDocument.Load(PathOf("Test.eap")).Root;
      // Both runs share one eaCommand root, and its child packages appear in creation order.
      Assert.Single(root.Elements("package"));
      XElement[] packages = root.Element("package").Elements("package").ToArray();
      Assert.Equal(2, packages.Length);
      Assert.Equal(new[] { "A" }, ElementNames(packages[0]));
      Assert.StartsWith("LL.eaCmd.", (string)packages[1].Attribute("name"));
      Assert.Equal(new[] { "B" }, ElementNames(packages[1]));
    }

    [Fact]
    public void DirectoriesAreImportedWithoutSubfolders()
    {
      MakeFile("one/A.cs");
      MakeFile("one/sub/C.cs");
      MakeFile("two/B.cs");
      // -d imports only the top level of each folder, so one/sub/C.cs is left out.
      Run("-p", PathOf("Test.eap"), "-d", PathOf("one"), PathOf("two"), "-t", PathOf("report"), "-pn", "Pkg");

      Assert.Equal(new[] { "A", "B" }, ElementNames(PackageIn("Test.eap", "Pkg")));
    }

    [Fact]
    public void RecursiveImportFiltersAndExcludesByShortNames()
    {
      MakeFile("in/A.cs");
      MakeFile("in/notes.txt");
      MakeFile("in/sub/C.cs");
      MakeFile("in/sub/Skip.cs");
      MakeFile("in/.svn/D.cs");
      // -re keeps only names ending in .cs, which drops notes.txt; -ef and -ed match bare file and
      // folder names, so Skip.cs and everything under .svn are excluded.
      Run("-p", PathOf("Test.eap"), "-dr", PathOf("in"), "-server", "-re", "\\.cs$", "-ef", "Skip.cs", "-ed", ".svn",
        "-t", PathOf("report"), "-pn", "Pkg");

      Assert.Equal(new[] { "A", "C" }, ElementNames(PackageIn("Test.eap", "Pkg")));
    }

    [Fact]
    public void PackageStructureIsWrittenToRegistry()
    {
      string output = Run("-p", PathOf("Test.eap"), "-f", MakeFile("A.cs"), "-t", PathOf("report"), "-ppn");

      Assert.Contains("PackagePerNamespace", output);
      // The current user's EA options key must hold 2 after a run with -ppn.
      using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Sparx Systems\\EA400\\EA\\OPTIONS"))
        Assert.Equal(2, key.GetValue("IMPORT_TREE_PREVIOUS_PKG_STRUCT_NS"));
    }

    [Fact]
    public void ImportedPackageGetsLaidOutClassDiagramUnlessSkipped()
    {
      Run("-p", PathOf("Test.eap"), "-f", MakeFile("A.cs"), MakeFile("B.cs"), "-t", PathOf("report"), "-pn", "Pkg");
      // With -nodiagrams this run must add no diagram to its package.
      Run("-p", PathOf("Test.eap"), "-f", MakeFile("C.cs"), "-t", PathOf("report"), "-pn", "None", "-nodiagrams");

      XElement package = PackageIn("Test.eap", "Pkg");
      XElement diagram = package.Element("diagram");
      Assert.Equal("Pkg", (string)diagram.Attribute("name"));
      Assert.True((bool)diagram.Attribute("laidOut"));
      // The diagram holds one object per element, with the same IDs in the same order.
      Assert.Equal(package.Elements("element").Select(e => (string)e.Attribute("id")),
        diagram.Elements("object").Select(o => (string)o.Attribute("elementID")));
      // The eaCommand parent gets no diagram of its own.
      Assert.Empty(package.Parent.Elements("diagram"));
      Assert.Empty(PackageIn("Test.eap", "None").Elements("diagram"));
    }

    [Fact]
    public void HtmlReportIsWrittenIntoNewTargetDirectory()
    {
      // out/report does not exist yet, so the program has to create it; the report is named index
      // with the .htm extension.
      Run("-p", PathOf("Test.eap"), "-f", MakeFile("A.cs"), "-t", PathOf("out/report"), "-pn", "Pkg");

      string report = File.ReadAllText(PathOf("out/report/index.htm"));
      Assert.Contains("Pkg", report);
      Assert.Contains("Element A", report);
      // The report starts at the imported package, so the eaCommand root's name must not appear.
      Assert.DoesNotContain("eaCommand", report);
    }

    [Fact]
    public void ParameterErrorsArePrintedAndNothingIsImported()
    {
      string file = MakeFile("A.cs");
      string project = PathOf("Test.eap");
      // Each run pairs with the message at the same index: -t without a value, -f together with -d
      // or -dr, no -p, no -t, no files, and -f followed directly by another option.
      string[][] runs =
      {
        new[] { "-p", project, "-f", file, "-t" },
        new[] { "-p", project, "-f", file, "-d", _dir, "-t", _dir },
        new[] { "-p", project, "-dr", _dir, "-f", file, "-t", _dir },
        new[] { "-f", file, "-t", _dir },
        new[] { "-p", project, "-f", file },
        new[] { "-p", project, "-t", _dir },
        new[] { "-p", project, "-f", "-t", _dir },
      };
      string[] messages =
      {
        "Error reading Parameters. Please check again!",
        "Parameters directory and files found. Please choose only one!",
        "Parameters directory and files found. Please choose only one!",
        "ProjectFile error. Please check parameter ProjectFile!",
        "Parameter error. Missing target directory!",
        "Parameter error. Missing files and directories!",
        "Error reading Parameters. Please check again!",
      };
      for (int i = 0; i < runs.Length; i++)
      {
        string output = Run(runs[i]);
        Assert.Contains(messages[i], output);
        Assert.Contains("started :", output);
        Assert.Contains("finished:", output);
        // A failed parameter check must leave no project file behind.
        Assert.False(File.Exists(project));
      }
    }
    #endregion
  }
}
