/*
 * Wraps the Microsoft.Win32 registry API in static helpers for reading, listing, writing and
 * deleting values. Each operation has an overload taking an explicit root key and subkey path, and
 * a shorter one that forwards to it with the process-wide default held in s_category and s_path.
 * Reads open the subkey read-only, while writes and deletes open it through CreateSubKey. Failures
 * are caught and logged through AVerDebug.Log, so callers get a fallback value instead: null or ""
 * from reads, an empty array or list from listings, nothing from writes and deletes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace DorteRo
{
    public class RegistryAdapter
    {
        #region  Member
        public static RegistryKey LocalMachine = Registry.LocalMachine;
        public static RegistryKey CurrentUser = Registry.CurrentUser;

        /// <summary>
        /// Shared default root for every caller in the process. It starts at the current user's
        /// DorteRo\Temp until SetDefaultRoot replaces it.
        /// </summary>
        protected static RegistryKey s_category = Registry.CurrentUser;
        protected static String s_path = "DorteRo\\Temp";
        #endregion
        #region Constructor
        public RegistryAdapter()
        {

        }

        #endregion

        #region  Data
        /// <summary>
        /// Changes the root for every later call to the overloads without a root argument, for all
        /// callers in the process; the path is not checked, since Write creates it on demand.
        /// </summary>
        public static void SetDefaultRoot(RegistryKey category, String path)
        {
            s_category = category;
            s_path = path;
        }

        public static object Read(String keyName)
        {
            return RegistryAdapter.Read(s_category, s_path, keyName);
        }

        /// <summary>
        /// Returns the raw value object, or null when either the subkey or the named value is
        /// absent, and "" when opening or reading throws, which a caller cannot tell apart from a
        /// stored empty string.
        /// </summary>
        public static object Read(RegistryKey rootCategory, String path, String keyName)
        {
            object ret = null;
            RegistryKey _RegistryKey;

            try
            {
                // Opened with write access off, so only read permission on the key is needed.
                _RegistryKey = rootCategory.OpenSubKey(path, false);
                if (_RegistryKey == null)
                {
                    AVerDebug.Log("Warning: key not found.   " + rootCategory.ToString() + "\\" + path + "\\" + keyName);
                }
                else
                {
                    ret = _RegistryKey.GetValue(keyName);
                    _RegistryKey.Close();
                }
            }
            catch (System.Exception e)
            {
                AVerDebug.Log("[RegistryAdapter] Error when reading key: " + rootCategory.ToString() + "\\" + path + "\\" + keyName);
                AVerDebug.Log(e);
                return "";
            }
            return ret;
        }

        public static String ReadString(String keyName)
        {
            return RegistryAdapter.ReadString(s_category, s_path, keyName);
        }

        /// <summary>
        /// Flattens Read's outcomes to text: null becomes "", the "" fallback stays "", and any
        /// other value uses ToString, so a DWORD 42 gives "42" and a REG_MULTI_SZ gives
        /// "System.String[]".
        /// </summary>
        public static String ReadString(RegistryKey rootCategory, String path, String keyName)
        {
            String ret = "";
            object obj = RegistryAdapter.Read(rootCategory, path, keyName);
            if (obj != null)
            {
                ret = obj.ToString();
            }
            return ret;
        }

        public static String[] ListSubKey()
        {
            return RegistryAdapter.ListSubKey(s_category, s_path);
        }

        /// <summary>
        /// Starts from an empty array, so a missing subkey or a failure returns zero names rather
        /// than null.
        /// </summary>
        public static String[] ListSubKey(RegistryKey rootCategory, String path)
        {
            String[] subKeys = new String[] { };
            RegistryKey _RegistryKey;

            try
            {
                _RegistryKey = rootCategory.OpenSubKey(path, false);
                if (_RegistryKey == null)
                {
                    AVerDebug.Log("[RegistryAdapter] key no found. " + path);
                }
                else
                {
                    subKeys = _RegistryKey.GetSubKeyNames();
                    _RegistryKey.Close();
                }
            }
            catch (System.Exception)
            {
                AVerDebug.Log("[RegistryAdapter] Error when reading key: " + rootCategory.ToString() + "\\" + path);
            }
            if (subKeys == null)
            {
                AVerDebug.Log("Warning: no this subKey : " + rootCategory.ToString() + "\\" + path);
            }
            else
            {
                AVerDebug.Log("[RegistryAdapter] subKey : " + rootCategory.ToString() + "\\" + path + "\n" + subKeys);
            }
            return subKeys;
        }
        public static List<KeyValue> ListValues()
        {
            return RegistryAdapter.ListValues(s_category, s_path);
        }

        /// <summary>
        /// Pairs each value name directly under the subkey with its ToString text, so a DWORD shows
        /// as decimal and binary data as "System.Byte[]". When the subkey is missing, valueNames
        /// stays null, the loop throws and the catch leads to the empty list being returned; a
        /// failure part-way returns the pairs gathered so far.
        /// </summary>
        public static List<KeyValue> ListValues(RegistryKey rootCategory, String path)
        {
            List<KeyValue> vals = new List<KeyValue>() ;
            String[] valueNames = null;
            RegistryKey _RegistryKey;

            try
            {
                _RegistryKey = rootCategory.OpenSubKey(path, false);
                if (_RegistryKey == null)
                {
                    AVerDebug.Log("[RegistryAdapter] key no found. " + path);
                }
                else
                {
                    valueNames = _RegistryKey.GetValueNames();
                }
                for (int i = 0; i < valueNames.Length; i++)
                {
                    vals.Add(new KeyValue(valueNames[i], _RegistryKey.GetValue(valueNames[i]).ToString()));
                }
                _RegistryKey.Close();
            }
            catch (System.Exception)
            {
                AVerDebug.Log("[RegistryAdapter] Error when reading key: " + rootCategory.ToString() + "\\" + path);
            }
            if (valueNames == null)
            {
                AVerDebug.Log("Warning: no this subKey : " + rootCategory.ToString() + "\\" + path);
            }
            else
            {
                AVerDebug.Log("[RegistryAdapter] subKey : " + rootCategory.ToString() + "\\" + path + "\n" + vals.ToString());
            }
            return vals;
        }
        public static void Write(String keyName, String value)
        {
            RegistryAdapter.Write(s_category, s_path, keyName, value);
        }

        public static void Write(RegistryKey rootCategory, String path, String keyName, String value)
        {
            try
            {
                // CreateSubKey opens the path writable, creating it and any missing parent keys
                // first, so a new path needs no setup.
                RegistryKey _RegistryKey = rootCategory.CreateSubKey(path);
                // Stored as REG_SZ, while the int overload stores REG_DWORD, so a value's registry
                // type depends on which overload wrote it.
                _RegistryKey.SetValue(keyName, value, RegistryValueKind.String);
                _RegistryKey.Close();
            }
            catch (System.Exception)
            {
                AVerDebug.Log("[RegistryAdapter] Error write key " + rootCategory.ToString() + "\\" + path + "\\" + keyName + " = " + value);
            }
        }

        public static void Write(String keyName, int value)
        {
            RegistryAdapter.Write(s_category, s_path, keyName, value);
        }

        public static void Write(RegistryKey rootCategory, String path, String keyName, int value)
        {
            try
            {
                RegistryKey _RegistryKey = rootCategory.CreateSubKey(path);
                // A negative int keeps its 32-bit pattern, so -1 is stored as 0xFFFFFFFF and reads
                // back as -1.
                _RegistryKey.SetValue(keyName, value, RegistryValueKind.DWord);
                _RegistryKey.Close();
            }
            catch (System.Exception)
            {
                AVerDebug.Log("[RegistryAdapter] Error write key " + rootCategory.ToString() + "\\" + path + "\\" + keyName + " = " + value);
            }
        }

        public static void Delete(String keyName)
        {
            RegistryAdapter.Delete(s_category, s_path, keyName);
        }

        public static void Delete(RegistryKey rootCategory, String path, String keyName)
        {
            try
            {
                // Going through CreateSubKey means deleting from a path that does not exist
                // creates that empty subkey; DeleteValue then throws for the missing name, and the
                // catch only logs it.
                RegistryKey _RegistryKey = rootCategory.CreateSubKey(path);
                _RegistryKey.DeleteValue(keyName);
                _RegistryKey.Close();
            }
            catch (System.Exception)
            {
                AVerDebug.Log("[RegistryAdapter] Error to delete key " + rootCategory.ToString() + "\\" + path + "\\" + keyName);
            }
        }
        #endregion

    }

    /// <summary>
    /// Name and text pair built by ListValues; the "" initialisers are replaced by whatever the
    /// constructor receives, null included.
    /// </summary>
    public class KeyValue
    {
        public KeyValue(string key, string value)
        {
            this.key = key;
            this.value = value;
        }
        public string key = "";
        public string value = "";
    }
}
