/*
 * Builds the list of file paths under one directory for the command to import. GetFiles reads
 * either a single directory level or, through GetFilesRecursive, the whole tree, where
 * subdirectories named in ExcludeDirectoryList are skipped. When RegularExpression is non-empty,
 * the result then passes through FilterFiles. FilterFiles keeps only names that match the pattern
 * and drops any listed in ExcludeFileList.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Text.RegularExpressions;

namespace LL.EnterpriseArchitect.eaCommand
{
  class CollectFiles
  {
    #region Atributes
    private string _regularExpression = string.Empty;
    private bool _recursive = false;
    private List<string> _excludeFileList = null;
    private List<string> _excludeDirectoryList = null;

    #endregion

    #region Properties
    public string RegularExpression
    {
      set { _regularExpression = value; }
    }

    public bool Recursive
    {
      set { _recursive = value; }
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
    #endregion

    #region Methods
    /// <summary>
    /// Without recursion only the top level is read and the directory exclusions are never
    /// consulted. Errors from Directory.GetFiles propagate to the caller here.
    /// </summary>
    public List<string> GetFiles(string directory)
    {
      List<string> files = new List<string>();
      if (_recursive)
        files = GetFilesRecursive(directory);
      else
        files.AddRange(Directory.GetFiles(directory, "*.*"));

      if (_regularExpression.Length > 0)
        return FilterFiles(files);

      return files;
    }

    /// <summary>
    /// Depth-first walk using an explicit stack. An exception while reading any directory is
    /// swallowed, so that directory's files and its whole subtree are left out. The starting
    /// directory itself is never tested against the exclusions.
    /// </summary>
    public List<string> GetFilesRecursive(string directory)
    {
      List<string> result = new List<string>();
      Stack<string> stack = new Stack<string>();

      stack.Push(directory);
      while (stack.Count > 0)
      {
        string subDir = stack.Pop();
        try
        {
          result.AddRange(Directory.GetFiles(subDir, "*.*"));
          foreach (string dir in Directory.GetDirectories(subDir))
          {
            if (_excludeDirectoryList == null)
              stack.Push(dir);
            else
            {
              // Example: "C:\src\.svn" gives the short name ".svn", so listing either the full
              // path or the bare name excludes it. Both comparisons are case-sensitive.
              int idx = dir.LastIndexOf(Path.DirectorySeparatorChar);
              string shortName = dir.Substring(idx + 1);
              if (_excludeDirectoryList.Contains(dir) == false &&
                  _excludeDirectoryList.Contains(shortName) == false)
              {
                stack.Push(dir);
              }
            }
          }
        }
        catch { }
      }
      return result;
    }

    /// <summary>
    /// Removes entries from the list passed in and returns that same list. Walking backwards keeps
    /// RemoveAt from shifting entries that have not been visited yet.
    /// </summary>
    public List<string> FilterFiles(List<string> fileList)
    {
      if (_regularExpression.Length == 0)
        return fileList;

      for (int idx = fileList.Count - 1; idx > -1; idx--)
      {
        string filepath = fileList[idx];
        string filename = Path.GetFileName(filepath);
        if (!RegularExp(filename, _regularExpression))
          fileList.RemoveAt(idx);
        else if (CompareToExcludeList(filepath, filename))
          fileList.RemoveAt(idx);
      }
      return fileList;
    }

    private bool RegularExp(string str, string expr)
    {
      bool result = false;
      // Match searches anywhere in the name and ignores case, so "\.cs$" keeps "A.CS" and the
      // pattern "cs" also keeps "docs.txt".
      Regex regexObj = new Regex(expr, RegexOptions.IgnoreCase);
      Match matchObj = regexObj.Match(str);
      result = matchObj.Success;
      regexObj = null;
      matchObj = null;
      return result;
    }

    /// <summary>
    /// A file is excluded if either its full path or its bare file name is listed exactly.
    /// </summary>
    private bool CompareToExcludeList(string fullName, string fileName)
    {
      if (_excludeFileList == null)
        return false;

      return _excludeFileList.Contains(fullName) || _excludeFileList.Contains(fileName);
    }
    #endregion
  }
}
