// Stand-in for Sparx Systems Enterprise Architect's automation interface (namespace EA).
// EA is a Windows host program reached through COM and is not rebuilt here: this keeps only the
// members eaCommand calls. The project file holds the package tree as this stand-in's own plain XML
// (not EA's format); imports record one element per file (no source is parsed); diagram layout
// draws nothing; the HTML report is a single index page.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace EA
{
  public enum CreateModelType
  {
    cmEAPFromBase = 0
  }

  public class Collection : IEnumerable
  {
    #region Attributes
    private List<object> _items = new List<object>();
    private Func<string, object> _create;
    #endregion

    #region Methods
    internal Collection(Func<string, object> create)
    {
      _create = create;
    }

    public int Count
    {
      get { return _items.Count; }
    }

    public object GetAt(int index)
    {
      return _items[index];
    }

    /// <summary>
    /// The type argument is ignored in this stub and every collection builds one fixed kind of
    /// object, whereas EA uses the type to choose what kind of item to create.
    /// </summary>
    public object AddNew(string name, string type)
    {
      object item = _create(name);
      _items.Add(item);
      return item;
    }

    /// <summary>
    /// Empty in this stub; in EA, Refresh reloads the collection's contents from the repository.
    /// </summary>
    public void Refresh()
    {
    }

    public IEnumerator GetEnumerator()
    {
      return _items.GetEnumerator();
    }
    #endregion
  }

  public class Package
  {
    #region Attributes
    private Repository _repository;
    #endregion

    #region Properties
    public string Name { get; set; }
    public int PackageID { get; internal set; }
    public int ParentID { get; internal set; }
    public string PackageGUID { get; internal set; }
    public Collection Packages { get; private set; }
    public Collection Elements { get; private set; }
    public Collection Diagrams { get; private set; }
    #endregion

    #region Methods
    internal Package(Repository repository, string name, int parentID)
    {
      _repository = repository;
      Name = name;
      ParentID = parentID;
      PackageID = repository.NextId();
      PackageGUID = Repository.NewGuid();
      Packages = new Collection(n => new Package(_repository, n, PackageID));
      Elements = new Collection(n => new Element { Name = n, ElementID = _repository.NextId() });
      Diagrams = new Collection(n => new Diagram(n));
    }

    /// <summary>
    /// Returns true without storing anything in this stub, whereas EA's Update writes the package
    /// to the repository; here changes reach disk only when Exit saves the tree.
    /// </summary>
    public bool Update()
    {
      return true;
    }
    #endregion
  }

  public class Element
  {
    public string Name { get; set; }
    public int ElementID { get; internal set; }
    internal string Language { get; set; }
  }

  public class Diagram
  {
    #region Properties
    public string Name { get; set; }
    public string DiagramGUID { get; internal set; }
    public Collection DiagramObjects { get; private set; }
    internal bool LaidOut { get; set; }
    #endregion

    #region Methods
    internal Diagram(string name)
    {
      Name = name;
      DiagramGUID = Repository.NewGuid();
      DiagramObjects = new Collection(n => new DiagramObject());
    }

    public bool Update()
    {
      return true;
    }
    #endregion
  }

  public class DiagramObject
  {
    public int ElementID { get; set; }

    public bool Update()
    {
      return true;
    }
  }

  public class Repository
  {
    #region Attributes
    private string _file = null;
    private int _lastId = 0;
    #endregion

    #region Properties
    public Collection Models { get; private set; }
    #endregion

    #region Methods
    public Repository()
    {
      Models = new Collection(n => new Package(this, n, 0));
    }

    internal static string NewGuid()
    {
      return Guid.NewGuid().ToString("B").ToUpper();
    }

    internal int NextId()
    {
      return ++_lastId;
    }

    /// <summary>
    /// The model type and window handle are ignored; this stub writes an empty project element
    /// instead of building a project from EA's base model.
    /// </summary>
    public bool CreateModel(CreateModelType type, string filePath, int parentWnd)
    {
      try
      {
        new XDocument(new XElement("project")).Save(filePath);
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    public bool OpenFile(string filePath)
    {
      _file = filePath;
      LoadPackages(XDocument.Load(filePath).Root, Models);
      return true;
    }

    private void LoadPackages(XElement xParent, Collection packages)
    {
      foreach (XElement xPackage in xParent.Elements("package"))
      {
        Package package = (Package)packages.AddNew((string)xPackage.Attribute("name"), "");
        package.PackageID = Restore(xPackage);
        package.PackageGUID = (string)xPackage.Attribute("guid");
        foreach (XElement xElement in xPackage.Elements("element"))
        {
          Element element = (Element)package.Elements.AddNew((string)xElement.Attribute("name"), "");
          element.ElementID = Restore(xElement);
          element.Language = (string)xElement.Attribute("language");
        }
        foreach (XElement xDiagram in xPackage.Elements("diagram"))
        {
          Diagram diagram = (Diagram)package.Diagrams.AddNew((string)xDiagram.Attribute("name"), "");
          diagram.DiagramGUID = (string)xDiagram.Attribute("guid");
          diagram.LaidOut = (bool)xDiagram.Attribute("laidOut");
          foreach (XElement xObject in xDiagram.Elements("object"))
            ((DiagramObject)diagram.DiagramObjects.AddNew("", "")).ElementID = (int)xObject.Attribute("elementID");
        }
        LoadPackages(xPackage, package.Packages);
      }
    }

    private int Restore(XElement xItem)
    {
      int id = (int)xItem.Attribute("id");
      _lastId = Math.Max(_lastId, id);
      return id;
    }

    private XElement SavePackage(Package package)
    {
      return new XElement("package",
        new XAttribute("id", package.PackageID),
        new XAttribute("name", package.Name),
        new XAttribute("guid", package.PackageGUID),
        package.Elements.Cast<Element>().Select(e => new XElement("element",
          new XAttribute("id", e.ElementID), new XAttribute("name", e.Name), new XAttribute("language", e.Language ?? ""))),
        package.Diagrams.Cast<Diagram>().Select(d => new XElement("diagram",
          new XAttribute("name", d.Name), new XAttribute("guid", d.DiagramGUID), new XAttribute("laidOut", d.LaidOut),
          d.DiagramObjects.Cast<DiagramObject>().Select(o => new XElement("object", new XAttribute("elementID", o.ElementID))))),
        package.Packages.Cast<Package>().Select(SavePackage));
    }

    internal IEnumerable<Package> AllPackages(Collection packages)
    {
      foreach (Package package in packages)
      {
        yield return package;
        foreach (Package child in AllPackages(package.Packages))
          yield return child;
      }
    }

    public Project GetProjectInterface()
    {
      return new Project(this);
    }

    public Package GetPackageByGuid(string packageGuid)
    {
      return AllPackages(Models).FirstOrDefault(p => p.PackageGUID == packageGuid);
    }

    /// <summary>
    /// In EA, Exit only shuts the program down; this stub also writes the whole package tree back
    /// to the file given to OpenFile.
    /// </summary>
    public void Exit()
    {
      if (_file != null)
        new XDocument(new XElement("project", Models.Cast<Package>().Select(SavePackage))).Save(_file);
    }
    #endregion
  }

  public class Project
  {
    #region Attributes
    private Repository _repository;
    #endregion

    #region Methods
    internal Project(Repository repository)
    {
      _repository = repository;
    }

    public string GUIDtoXML(string guid)
    {
      return "EAID_" + guid.Trim('{', '}').Replace('-', '_');
    }

    private Package FindPackage(string xmlGuid)
    {
      return _repository.AllPackages(_repository.Models).FirstOrDefault(p => GUIDtoXML(p.PackageGUID) == xmlGuid);
    }

    public bool ImportFile(string packageGuid, string language, string fileName, string options)
    {
      Package package = FindPackage(packageGuid);
      if (package == null || File.Exists(fileName) == false)
        return false;

      Element element = (Element)package.Elements.AddNew(Path.GetFileNameWithoutExtension(fileName), "Class");
      element.Language = language;
      return true;
    }

    public bool ImportDirectory(string packageGuid, string language, string directory, string options)
    {
      if (FindPackage(packageGuid) == null || Directory.Exists(directory) == false)
        return false;

      SearchOption search = options.Contains("recurse=1") ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
      foreach (string file in Directory.GetFiles(directory, "*", search))
        ImportFile(packageGuid, language, file, options);
      return true;
    }

    public bool LayoutDiagram(string diagramGuid, int layoutStyle)
    {
      foreach (Package package in _repository.AllPackages(_repository.Models))
        foreach (Diagram diagram in package.Diagrams)
          if (diagram.DiagramGUID == diagramGuid)
            return diagram.LaidOut = true;
      return false;
    }

    /// <summary>
    /// The image format and style arguments are ignored here, unlike in EA, where they control the
    /// generated report.
    /// </summary>
    public void RunHTMLReport(string packageGuid, string exportPath, string imageFormat, string style, string extension)
    {
      Package root = _repository.GetPackageByGuid(packageGuid);
      StringBuilder html = new StringBuilder("<html><body>\n");
      foreach (Package package in new[] { root }.Concat(_repository.AllPackages(root.Packages)))
      {
        html.AppendFormat("<h1>{0}</h1>\n<ul>\n", package.Name);
        foreach (Element element in package.Elements)
          html.AppendFormat("<li>Element {0} ({1})</li>\n", element.Name, element.Language);
        foreach (Diagram diagram in package.Diagrams)
          html.AppendFormat("<li>Diagram {0}: {1} objects, {2}</li>\n", diagram.Name, diagram.DiagramObjects.Count,
            diagram.LaidOut ? "laid out" : "not laid out");
        html.Append("</ul>\n");
      }
      File.WriteAllText(Path.Combine(exportPath, "index" + extension), html.Append("</body></html>\n").ToString());
    }
    #endregion
  }
}
