/*
 * Command-line entry point: it turns switches into settings on one EnterpriseArchitect object and
 * then calls RunApplication. Switches are matched case-insensitively, their values are kept
 * exactly as typed, and unknown arguments are silently ignored. Value switches consume the next
 * argument, while list switches consume every following argument up to the next one starting with
 * "-". Any exception, from parsing or from the run, is reduced to its message. Start and finish
 * times are printed whenever arguments were given.
 */
using System;
using System.Collections.Generic;


namespace LL.EnterpriseArchitect.eaCommand
{
  class Program
  {
    #region Attributes
    /// <summary>
    /// The static initializer runs before Main, so this marks the start of the run.
    /// </summary>
    static DateTime _started = DateTime.Now;
    #endregion

    #region Methods
    static void Main(string[] args)
    {
      // With no arguments the help is printed and the program exits without printing the times.
      if (args.Length == 0)
      {
        Console.WriteLine(HelpText());
        return;
      }

      EnterpriseArchitect entA = new EnterpriseArchitect();
      try
      {
        for (int i = 0; i < args.Length; i++)
        {
          string arg = args[i].ToLower();
          switch (arg)
          {
            // Help is printed but parsing continues, so a run still follows if the other arguments
            // are complete.
            case "/?":
            case "-?":
            case "-help":
            case "-h":
              {
                Console.WriteLine(HelpText());
                break;
              }
            case "-p":
              {
                // A value switch given as the last argument throws, which stops parsing and skips
                // RunApplication.
                i++;
                if (i >= args.Length)
                  throw new ArgumentException("Error reading Parameters. Please check again!");
                else
                  entA.ProjectFile = args[i];
                break;
              }
            case "-f":
              {
                // The helper advances i past the names it consumes.
                ImportFileList(entA, ref i, args);
                break;
              }
            case "-d":
              {
                ImportDirectoryList(entA, ref i, args);
                break;
              }
            case "-t":
              {
                i++;
                if (i >= args.Length)
                  throw new ArgumentException("Error reading Parameters. Please check again!");
                else
                  entA.TargetDirectory = args[i];
                break;
              }
            case "-l":
              {
                i++;
                if (i >= args.Length)
                  throw new ArgumentException("Error reading Parameters. Please check again!");
                else
                  entA.Language = args[i];
                break;
              }
            case "-ppf":
              {
                entA.PackageType_ = PackageType.PackagePerFile;
                break;
              }
            case "-ppn":
              {
                entA.PackageType_ = PackageType.PackagePerNamespace;
                break;
              }
            case "-ppd":
              {
                entA.PackageType_ = PackageType.PackagePerDirectory;
                break;
              }
            // Turns recursion on, then reads the list exactly like -d. A later -d or -dr replaces
            // the directory list, but recursion stays on.
            case "-dr":
              {
                entA.RecursiveDirectories = true;
                ImportDirectoryList(entA, ref i, args);
                break;
              }
            case "-pn":
              {
                i++;
                if (i >= args.Length)
                  throw new ArgumentException("Error reading Parameters. Please check again!");
                else
                  entA.PackageName = args[i];
                break;
              }
            case "-re":
              {
                i++;
                if (i >= args.Length)
                  throw new ArgumentException("Error reading Parameters. Please check again!");
                else
                  entA.Filter = args[i];
                break;
              }
            // Sets the same value the object already has by default.
            case "-server":
              {
                entA.RunOnServer = true;
                break;
              }
            case "-ef":
              {
                ExcludeFileList(entA, ref i, args);
                break;
              }
            case "-ed":
              {
                ExcludeDirectoryList(entA, ref i, args);
                break;
              }
            // Both spellings of the switch are accepted.
            case "-nodigrams":
            case "-nodiagrams":
              {
                entA.NoDiagrams = true;
                break;
              }
          }
        }

        // Reached only if every argument parsed. The ArgumentExceptions from RunApplication's own
        // checks land in the same catch.
        entA.RunApplication();
      }
      catch (Exception e)
      {
        Console.WriteLine(e.Message);
      }
      // Formatted with the 12-hour "hh" and no AM/PM marker or date.
      Console.WriteLine("started : " + _started.ToString("hh:mm:ss"));
      Console.WriteLine("finished: " + DateTime.Now.ToString("hh:mm:ss"));
      entA = null;
    }

    /// <summary>
    /// Collects names until the next argument that starts with "-", then steps the index back one
    /// so the for loop's i++ lands on that switch. Example: "-f a.cs b.cs -t out" enters with i=0,
    /// collects a.cs and b.cs, stops at index 3, and leaves i=2, so the loop continues at "-t". A
    /// repeated -f replaces the earlier list. Combining -f with -d throws in either order.
    /// </summary>
    private static void ImportFileList(EnterpriseArchitect entA, ref int iArgIdx, string[] args)
    {
      if (entA.DirectoryList != null)
        throw new ArgumentException("Parameters directory and files found. Please choose only one!");

      entA.FileList = new List<string>();
      iArgIdx++;
      while (iArgIdx < args.Length && args[iArgIdx].StartsWith("-") == false)
      {
        entA.FileList.Add(args[iArgIdx]);
        iArgIdx++;
      }
      if (entA.FileList.Count == 0)
        throw new ArgumentException("Error reading Parameters. Please check again!");

      iArgIdx--;
    }

    /// <summary>
    /// Follows the same consumption rule as ImportFileList. It throws only if files were already
    /// given, so a second -d or -dr replaces the earlier directory list.
    /// </summary>
    private static void ImportDirectoryList(EnterpriseArchitect entA, ref int iArgIdx, string[] args)
    {
      if (entA.FileList != null)
        throw new ArgumentException("Parameters directory and files found. Please choose only one!");

      entA.DirectoryList = new List<string>();
      iArgIdx++;
      while (iArgIdx < args.Length && args[iArgIdx].StartsWith("-") == false)
      {
        entA.DirectoryList.Add(args[iArgIdx]);
        iArgIdx++;
      }
      if (entA.DirectoryList.Count == 0)
        throw new ArgumentException("Error reading Parameters. Please check again!");

      iArgIdx--;
    }

    /// <summary>
    /// Uses the same consumption rule. It replaces any earlier -ef list and throws if no names
    /// follow.
    /// </summary>
    private static void ExcludeFileList(EnterpriseArchitect entA, ref int iArgIdx, string[] args)
    {
      entA.ExcludeFileList = new List<string>();
      iArgIdx++;
      while (iArgIdx < args.Length && args[iArgIdx].StartsWith("-") == false)
      {
        entA.ExcludeFileList.Add(args[iArgIdx]);
        iArgIdx++;
      }
      if (entA.ExcludeFileList.Count == 0)
        throw new ArgumentException("Error reading Parameters. Please check again!");

      iArgIdx--;
    }

    /// <summary>
    /// Uses the same consumption rule for -ed. It replaces any earlier list and throws if no names
    /// follow.
    /// </summary>
    private static void ExcludeDirectoryList(EnterpriseArchitect entA, ref int iArgIdx, string[] args)
    {
      entA.ExcludeDirectoryList = new List<string>();
      iArgIdx++;
      while (iArgIdx < args.Length && args[iArgIdx].StartsWith("-") == false)
      {
        entA.ExcludeDirectoryList.Add(args[iArgIdx]);
        iArgIdx++;
      }
      if (entA.ExcludeDirectoryList.Count == 0)
        throw new ArgumentException("Error reading Parameters. Please check again!");

      iArgIdx--;
    }

    /// <summary>
    /// Drops the first and last characters of any string of three or more characters without
    /// checking that they are quotes. For example, "\"a\"" gives "a" and "abc" gives "b".
    /// </summary>
    private static string RemoveQuotation(string s)
    {
      if (s.Length < 3)
        return s;
      else
        return s.Substring(1, s.Length - 2);
    }

    /// <summary>
    /// Returns the usage text that is shown for no arguments or a help switch.
    /// </summary>
    private static string HelpText()
    {
      return @"---LL.EnterpriseArchitect.eaCommand---
Import Files or directories into Enterprise Architect project, and run HTML report.
Pay attention when passing in directories: 
  e.g. '-t ""c:\tmp\""' results in wrong interpretation of follwing params!
Parameters:
  -p <Test.eap>
    EA-Project to open; if the file does not exists, a new project is created in TargetDirectory

  -f <ImportFile.cs>
    File to import; multiple files might be passed in using blanks between the names
    e.g. -f File1.cs File2.cs

  -d <ImportDirectory>
    Directory to import; multiple directories possible
    e.g. -d Dir1 Dir2 Dir3

  -dr <ImportDirectory>
    Same as -d, but imports directories recursivly
    use either -dr or -d, but never both!

  -t <TargetDirectory>
    Directory to create report (and if desired ea-project) in

  -server
    combine with option -d or -dr to filter files using regularExpression; also use this when running on server

   -ef <ExcludeFiles>
    list of files to be excluded from import
    only used in combination with RegularExpression
    might be fullnames (c:\tmp.cs) or filenames (tmp.cs)
    
   -ed <ExcludeDirectories>
    list of directories to be skipped completely in import
    only used in combination with RegularExpression
    might be fullnames (c:\.svn) or filenames (.svn)
    
   -re <RegularExpression>
    Regular Expression to filter Files or Directories
    only used in combination with -d, -dr and -server

  -ppf
    flag to create one package per file

  -ppn
    flag to create one package per namespace
    optional; if not set 'package per file' is default

  -ppd
    flag to create one package per directory
    optional; if not set 'package per file' is default
	
   -pn <PackageName>
    name of Package to be created in Root; if empty, packageName LL.eaCmd.<DateTime> is used

   -l <Language>
    Language of import files/directories. valid values are 'ActionScript', 'C', 'C++', 'C#', 'Deplhi', 'Java', 'PHP', 'VBNet'
    if using option -f, ""DNPE"" is used to import .Net assembly or Java.class files

  -h <Help>
    Displays this help message; might also be -help, -?, or /?  

   -nodiagrams
    do not create a diagram per package; default = create";
    }

    #endregion
  }
}
