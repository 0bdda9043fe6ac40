/*
 * Writes the importer's package-structure option as a DWORD under a fixed key in the current
 * user's registry hive. Each method opens the key with CreateSubKey, which creates the key if it
 * is missing, and writes one value. It then returns true, or prints the exception and returns
 * false. EAPackagePerType writes the integer of a PackageType, which gives the same numbers 0, 1
 * and 2 that the three fixed methods pass as strings. RunApplication uses EAPackagePerType.
 */
using System;
using System.Security;
using Microsoft.Win32;

namespace LL.EnterpriseArchitect.eaCommand
{
  public static class RegistrySettings
  {
    #region Attributes
    /// <summary>
    /// The path is relative to HKEY_CURRENT_USER, so only the current user's settings change.
    /// </summary>
    private static string eaRegistryPath = "Software\\Sparx Systems\\EA400\\EA\\OPTIONS";
    #endregion

    #region Methods

    public static bool EAPackagePerNamespace()
    {
      bool success = false;
      RegistryKey regKey = null;
      try
      {
        regKey = Registry.CurrentUser.CreateSubKey(eaRegistryPath);
        // The early return still passes through the finally block.
        if (regKey == null)
          return false;

        regKey.SetValue("IMPORT_TREE_PREVIOUS_PKG_STRUCT_NS", "2", RegistryValueKind.DWord);
        success = true;
      }
      catch (Exception e)
      {
        Console.WriteLine(e.ToString());
      }
      finally
      {
        regKey = null;
      }
      return success;
    }

    public static bool EAPackagePerFile()
    {
      bool success = false;
      RegistryKey regKey = null;
      try
      {
        regKey = Registry.CurrentUser.CreateSubKey(eaRegistryPath);
        if (regKey == null)
          return false;

        regKey.SetValue("IMPORT_TREE_PREVIOUS_PKG_STRUCT_NS", "1", RegistryValueKind.DWord);
        success = true;
      }
      catch (Exception e)
      {
        Console.WriteLine(e.ToString());
      }
      finally
      {
        regKey = null;
      }
      return success;
    }

    public static bool EAPackagePerDirectory()
    {
      bool success = false;
      RegistryKey regKey = null;
      try
      {
        regKey = Registry.CurrentUser.CreateSubKey(eaRegistryPath);
        if (regKey == null)
          return false;

        regKey.SetValue("IMPORT_TREE_PREVIOUS_PKG_STRUCT_NS", "0", RegistryValueKind.DWord);
        success = true;
      }
      catch (Exception e)
      {
        Console.WriteLine(e.ToString());
      }
      finally
      {
        regKey = null;
      }
      return success;
    }

    public static bool EAPackagePerType(PackageType packageType)
    {
      bool success = false;
      RegistryKey regKey = null;
      try
      {
        regKey = Registry.CurrentUser.CreateSubKey(eaRegistryPath);
        if (regKey == null)
          return false;

        // This cast is what ties the PackageType numbering to the stored setting:
        // PackagePerDirectory writes 0, PackagePerFile 1 and PackagePerNamespace 2.
        regKey.SetValue("IMPORT_TREE_PREVIOUS_PKG_STRUCT_NS", (int)packageType, RegistryValueKind.DWord);
        success = true;
      }
      catch (Exception e)
      {
        Console.WriteLine(e.ToString());
      }
      finally
      {
        regKey = null;
      }
      return success;
    }

  #endregion
  }
}
