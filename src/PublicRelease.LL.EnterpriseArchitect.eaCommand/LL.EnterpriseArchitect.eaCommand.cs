/*
 * Drives one import run through the EA automation interface. It validates the settings, prepares
 * folders and the per-user package-structure option, then opens or creates the project. Files or
 * directories are imported under a new package in the first model, an optional laid-out diagram is
 * added per package, and an HTML report is written for that package. Program fills the properties
 * from the command line and then calls RunApplication once. With the default RunOnServer,
 * RunsOnServer first turns directory input into a file list through CollectFiles, which is the
 * only path where the regex and exclusion settings act.
 */
using System;
using System.Collections.Generic;

using EA;

namespace LL.EnterpriseArchitect.eaCommand
{
  /// <summary>
  /// RegistrySettings.EAPackagePerType stores these numbers as-is, and they match the values the
  /// fixed per-type methods write, so they must keep their numbering.
  /// </summary>
  public enum PackageType
  {
    PackagePerDirectory = 0,
    PackagePerFile = 1,
    PackagePerNamespace = 2
  }

  public class EnterpriseArchitect
  {
    #region Atributes
    private List<string> _fileList = null;
    private List<string> _directoryList = null;
    private List<string> _excludeFileList = null;
    private List<string> _excludeDirectoryList = null;

    private string _projectFile = string.Empty;
    /// <summary>
    /// Timestamped to the minute when the object is built, so two runs started in the same minute
    /// get the same default name.
    /// </summary>
    private string _packageName = "LL.eaCmd." + DateTime.Now.ToString("yyyy-MM-dd_HH-mm");
    private string _language = "C#";
    private string _targetDirectory = string.Empty;
    private PackageType _packageType = PackageType.PackagePerFile;
    private string _filter = string.Empty;
    private bool _recursiveDirectories = false;
    /// <summary>
    /// True by default, so directory input is expanded by CollectFiles unless this is set false.
    /// The command line can only set it to true.
    /// </summary>
    private bool _runOnServer = true;
    private bool _noDiagrams = false;

    #endregion

    #region Properties 
    public List<string> FileList
    {
      get { return _fileList; }
      set { _fileList = value; }
    }

    public List<string> DirectoryList
    {
      get { return _directoryList; }
      set { _directoryList = value; }
    }

    public List<string> ExcludeFileList
    {
      get { return _excludeFileList; }
      set { _excludeFileList = value; }
    }

    public List<string> ExcludeDirectoryList
    {
      get { return _excludeDirectoryList; }
      set { _excludeDirectoryList = value; }
    }

    public string ProjectFile
    {
      get { return _projectFile; }
      set { _projectFile = value; }
    }

    public string PackageName
    {
      get { return _packageName; }
      set { _packageName = value; }
    }

    public string Language
    {
      get { return _language; }
      set { _language = value; }
    }

    public string TargetDirectory
    {
      get { return _targetDirectory; }
      set { _targetDirectory = value; }
    }

    public PackageType PackageType_
    {
      get { return _packageType; }
      set { _packageType = value; }
    }

    public string Filter
    {
      get { return _filter; }
      set { _filter = value; }
    }

    public bool RecursiveDirectories
    {
      get { return _recursiveDirectories; }
      set { _recursiveDirectories = value; }
    }

    public bool RunOnServer
    {
      get { return _runOnServer; }
      set { _runOnServer = value; }
    }

    public bool NoDiagrams
    {
      get { return _noDiagrams; }
      set { _noDiagrams = value; }
    }
    #endregion

    #region Methods
    public void RunApplication()
    {
      // These checks run before any EA instance starts. The paths are only tested for being empty,
      // not for validity.
      if (_projectFile.Length == 0) throw new ArgumentException("ProjectFile error. Please check parameter ProjectFile!");
      if (_fileList == null && _directoryList == null) throw new ArgumentException("Parameter error. Missing files and directories!");
      if (_targetDirectory.Length == 0) throw new ArgumentException("Parameter error. Missing target directory!");

      Repository eaRepository = null;
      try
      {
        // The folders and the registry option are prepared before the Repository is created.
        InitDirectories();
        SetUserImportSettings();

        Console.WriteLine("Start Enterprise Architect");
        eaRepository = new Repository();
        if (System.IO.File.Exists(_projectFile))
        {
          Console.WriteLine("Open EA project @" + _projectFile);
          eaRepository.OpenFile(_projectFile);
        }
        else
        {
          Console.WriteLine("Create new EA project @" + _projectFile);
          // A newly created project with no models gets an "eaCommand" model, so GetAt(0) below
          // has a package to return.
          if (eaRepository.CreateModel(CreateModelType.cmEAPFromBase, _projectFile, 0) == false)
            throw new ApplicationException("Cannot create new project " + _projectFile);

          eaRepository.OpenFile(_projectFile);
          if (eaRepository.Models.Count == 0)
            eaRepository.Models.AddNew("eaCommand", "");
        }

        Project eaProject = eaRepository.GetProjectInterface();
        Package modelRoot = eaRepository.Models.GetAt(0) as Package;
        if (modelRoot == null)
          throw new ApplicationException("Cannot read first model in project");

        Package importRoot = modelRoot.Packages.AddNew(_packageName, "") as Package;
        importRoot.Update();
        // The import calls are given the XML form of the GUID, while GetPackageByGuid and
        // RunHTMLReport below take the raw PackageGUID.
        string importRootGuid = eaProject.GUIDtoXML(importRoot.PackageGUID);

        // Must run after the package exists and before the import branches. When it converts
        // directories it fills _fileList and nulls _directoryList, so the file branch below is
        // taken instead of ImportDirectory.
        RunsOnServer();

        int iFile = 0;
        int iNumberOfFiles = 0;
        if (_fileList != null)
        {
          iNumberOfFiles = _fileList.Count;
          foreach (string file in _fileList)
          {
            iFile++;
            Console.WriteLine(string.Format("{0}/{1}: Import file {2}", iFile, iNumberOfFiles, file));
            // A failed import is only reported, and the loop goes on with the next file.
            if (eaProject.ImportFile(importRootGuid, _language, file, "") == false)
              Console.WriteLine("Cannot import file " + file);
          }
        }
        else if (_directoryList != null)
        {
          // Reached only when RunsOnServer did not build a file list. Recursion is then handed to
          // the importer as an option string.
          string recursive = _recursiveDirectories ? "recurse=1" : "";
          iNumberOfFiles = _directoryList.Count;
          foreach (string directory in _directoryList)
          {
            iFile++;
            Console.WriteLine(string.Format("{0}/{1}: Import directory {2}", iFile, iNumberOfFiles, directory));
            if (eaProject.ImportDirectory(importRootGuid, _language, directory, recursive) == false)
              Console.WriteLine("Cannot import directory " + directory);
          }
        }

        if (_noDiagrams == false)
        {
          // The package is fetched again by GUID after refreshing the models instead of reusing
          // importRoot, so the diagram walk starts from a freshly read object.
          eaRepository.Models.Refresh();
          Package reportRoot = eaRepository.GetPackageByGuid(importRoot.PackageGUID);
          Console.WriteLine("Create Diagram elements");
          CreateClassDiagrams(eaProject, reportRoot);
        }

        Console.WriteLine("Create HTML report @" + _targetDirectory);
        // The report covers only the new import package. The image format and style are fixed
        // literals.
        eaProject.RunHTMLReport(importRoot.PackageGUID, _targetDirectory, "PNG", "<default>", ".htm");
      }
      finally
      {
        // Exit runs even if the import or report throws; the exception still propagates to Main.
        if (eaRepository != null)
        {
          Console.WriteLine("Close Enterprise Architect");
          eaRepository.Exit();
        }
        eaRepository = null;
      }
    }

    private void SetUserImportSettings()
    {
      // A failure only prints a warning, and the import proceeds with whatever option is already
      // stored.
      if (RegistrySettings.EAPackagePerType(_packageType))
        Console.WriteLine(_packageType);
      else
        Console.WriteLine("WARNING: Unable to set " + _packageType);
    }


    private void InitDirectories()
    {
      if (System.IO.Directory.Exists(_targetDirectory) == false)
        System.IO.Directory.CreateDirectory(_targetDirectory);

      // A bare name like "Test.eap" yields an empty string, so nothing is created.
      // "c:\out\Test.eap" creates "c:\out" if it is missing.
      string root = System.IO.Path.GetDirectoryName(_projectFile);
      if (string.IsNullOrEmpty(root) == false && System.IO.Directory.Exists(root) == false)
        System.IO.Directory.CreateDirectory(root);
    }


    /// <summary>
    /// Expands each directory into files with CollectFiles, passing along the regex, recursion and
    /// exclusion settings. Errors are printed, not thrown. If one occurs after _fileList is
    /// created, the files gathered so far are imported, because RunApplication tests _fileList
    /// first.
    /// </summary>
    private void RunsOnServer()
    {
      CollectFiles cf = null;
      try
      {
        if (_directoryList == null || _runOnServer == false)
          return;
        cf = new CollectFiles();
        cf.RegularExpression = _filter;
        cf.Recursive = _recursiveDirectories;
        cf.ExcludeFileList = _excludeFileList;
        cf.ExcludeDirectoryList = _excludeDirectoryList;

        _fileList = new List<string>();
        foreach (string directory in _directoryList)
        {
          List<string> list = cf.GetFiles(directory);
          _fileList.AddRange(list);
        }
        _directoryList.Clear();
        _directoryList = null;
      }
      catch (Exception e)
      {
        Console.WriteLine(e.ToString());
      }
    }

    /// <summary>
    /// Gives each package that has a parent and holds elements a diagram of the same name with all
    /// its elements, then lays it out automatically. ParentID 0 skips a top-level model. The report
    /// root itself qualifies if it directly holds elements.
    /// </summary>
    private void CreateClassDiagrams(Project project, Package reportRoot)
    {
      List<Package> packages = new List<Package>();
      packages.AddRange(GetAllPackages(reportRoot));
      foreach (Package package in packages)
      {
        if (package.ParentID != 0 && package.Elements.Count != 0)
        {
          Diagram diagram = package.Diagrams.AddNew(package.Name, "") as Diagram;
          diagram.Update();
          foreach (Element element in package.Elements)
          {
            DiagramObject diagramObj = diagram.DiagramObjects.AddNew(element.Name, "") as DiagramObject;
            diagramObj.ElementID = element.ElementID;
            diagramObj.Update();
          }

          project.LayoutDiagram(diagram.DiagramGUID, 0);
        }
      }
    }

    /// <summary>
    /// Pre-order recursion that returns the package followed by all its descendants. A null package
    /// yields an empty list.
    /// </summary>
    private List<Package> GetAllPackages(Package package)
    {
      List<Package> packages = new List<Package>();
      if (object.ReferenceEquals(package, null) == false)
      {
        packages.Add(package);
        System.Collections.IEnumerator enumerator = package.Packages.GetEnumerator();
        enumerator.Reset();
        while (enumerator.MoveNext())
        {
          packages.AddRange(GetAllPackages((EA.Package)enumerator.Current));
        }
      }
      return packages;
    }
    #endregion
  }
}
