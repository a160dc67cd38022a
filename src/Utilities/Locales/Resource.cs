using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

using UTBase.Utilities;
using RALLAREN.Core.Domain.Common;
using RALLAREN.Core.Domain.Contracts;

namespace RALLAREN.Core.Utilities.Locales
{
    /// <summary>
    /// Reads localized strings and binary objects from a SQLite file, opening a new connection for
    /// every call. Every lookup reports failure by returning false rather than throwing.
    /// </summary>
    public class Resource : UtilityBase, ILocalesResource
    {
        private string _connString;

        #region UtilityBase

        protected override void OnInit(string data)
        {
            var globals = AppConfigObj as IGlobalVars;
            // OnInit must run before any lookup, since every method connects with this string; the
            // path comes from the application configuration read as IGlobalVars.
            _connString = $"Data Source={globals.AppDirs.LocaleResourceFile}";
        }
        #endregion
        #region ILocalesResource Implementation

        /// <summary>
        /// Return any native string.
        /// </summary>
        /// <param name="resKey">The resource key</param>
        /// <param name="value">The value to return</param>
        /// <returns>bool (true if native, else false)</returns>
        public bool GetString(string resKey, out  string value)
        {
            SQLiteConnection conn = null;
            try
            {
                conn = new SQLiteConnection(_connString);

                if (conn.State != ConnectionState.Open)
                    conn.Open();
                using var cmd = new SQLiteCommand("Select Value FROM StringTable WHERE ResKey = @resKey",
                    conn);
                cmd.Parameters.AddWithValue("@resKey", resKey);

                // ExecuteScalar gives null when no row matches, so an unknown key returns false
                // with a null value. A NULL or non-text column fails the cast, and the catch also
                // turns that into false.
                value = (string)cmd.ExecuteScalar();
            }
            catch
            {
                value = null;
                return false;
            }
            finally
            {
                // Runs on success and on failure, so the connection is closed before the method
                // returns either way.
                conn.Close();
            }
            return value != null;
        }

        /// <summary>
        /// Return any native object as a byte array.
        /// </summary>
        /// <param name="resKey">The resource key</param>
        /// <param name="bytes">The value to return</param>
        /// <returns>bool (true if native, else false)</returns>
        public bool GetObject(string resKey, out byte[] bytes)
        {
            SQLiteConnection conn = null;
            try
            {
                conn = new SQLiteConnection(_connString);

                if (conn.State != ConnectionState.Open)
                    conn.Open();
                using var cmd = new SQLiteCommand("Select Value FROM ObjectTable WHERE ResKey = @resKey",
                    conn);
                cmd.Parameters.AddWithValue("@resKey", resKey);

                // The as cast turns a missing row, a NULL column or a non-blob value into null, so
                // each of these returns false without throwing.
                bytes = cmd.ExecuteScalar() as byte[];
            }
            catch
            {
                bytes = null;
                return false;
            }
            finally
            {
                conn.Close();
            }
            return bytes != null;
        }

        /// <summary>
        /// Return a list of native string resources.
        /// </summary>
        /// <param name="componentId">The component id</param>
        /// <param name="resxHash">The dictionary of resource keys and values</param>
        /// <returns>true if successful, or false</returns>
        public bool GetStringList(string componentId, out Dictionary<string, string> resxHash)
        {
            // Assigned before the try so the out parameter is always set; it is replaced by null
            // if anything fails.
            resxHash = new Dictionary<string, string>();
            SQLiteConnection conn = null;
            try
            {
                conn = new SQLiteConnection(_connString);

                if (conn.State != ConnectionState.Open)
                    conn.Open();
                using var cmd  =   new SQLiteCommand("Select ResKey,Value FROM StringTable WHERE ComponentId = @componentId",
                    conn);
                cmd.Parameters.AddWithValue("@componentId", componentId);
                using var rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    // Later rows with the same ResKey overwrite earlier ones. A NULL value is
                    // stored as an empty string, because DBNull.ToString returns an empty string.
                    resxHash[rdr["ResKey"].ToString()] = rdr["Value"].ToString();
                }
            }
            catch
            {
                // On any error the caller gets null, never a partly filled dictionary.
                resxHash = null;
                return false;
            }
            finally
            {
                conn.Close();
            }
            // An unknown component id is not an error: it returns true with an empty dictionary.
            return true;
        }

        /// <summary>
        /// Return a list of native binary resources.
        /// </summary>
        /// <param name="componentId">The component id</param>
        /// <param name="resxHash">The dictionary of resource keys and byte streams</param>
        /// <returns>true if successful, or false</returns>
        public bool GetObjectList(string componentId, out Dictionary<string, byte[]> resxHash)
        {
            resxHash = new Dictionary<string, byte[]>();
            SQLiteConnection conn = null;
            try
            {
                conn = new SQLiteConnection(_connString);

                if (conn.State != ConnectionState.Open)
                    conn.Open();
                using var cmd = new SQLiteCommand("Select ResKey,Value FROM ObjectTable WHERE ComponentId = @componentId",
                    conn);
                cmd.Parameters.AddWithValue("@componentId", componentId);
                using var rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    // A NULL or non-blob value is stored as a null entry, so a key can be present
                    // and still map to null.
                    resxHash[rdr["ResKey"].ToString()] = rdr["Value"] as byte[];
                }
            }
            catch
            {
                resxHash = null;
                return false;
            }
            finally
            {
                conn.Close();
            }
            return true;
        }

        /// <summary>
        /// Return a complete list of native string resources.
        /// </summary>
        /// <param name="resxHash">The dictionary of resource keys and values</param>
        /// <returns>true if successful, or false</returns>
        public bool GetStringList(out Dictionary<string, string> resxHash)
        {
            resxHash = new Dictionary<string, string>();
            SQLiteConnection conn = null;
            try
            {
                conn = new SQLiteConnection(_connString);

                if (conn.State != ConnectionState.Open)
                    conn.Open();
                // No filter: the whole table is loaded into memory in one call.
                using var cmd = new SQLiteCommand($"Select ResKey,Value FROM StringTable",
                    conn);
                using var rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    resxHash[rdr["ResKey"].ToString()] = rdr["Value"].ToString();
                }
            }
            catch
            {
                resxHash = null;
                return false;
            }
            finally
            {
                conn.Close();
            }
            return true;
        }

        /// <summary>
        /// Return a complete list of native binary resources.
        /// </summary>
        /// <param name="resxHash">The dictionary of resource keys and byte streams</param>
        /// <returns>true if successful, or false</returns>
        public bool GetObjectList(out Dictionary<string, byte[]> resxHash)
        {
            resxHash = new Dictionary<string, byte[]>();
            SQLiteConnection conn = null;
            try
            {
                conn = new SQLiteConnection(_connString);

                if (conn.State != ConnectionState.Open)
                    conn.Open();
                using var cmd = new SQLiteCommand($"Select ResKey,Value FROM ObjectTable ",
                    conn);
                using var rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    resxHash[rdr["ResKey"].ToString()] = rdr["Value"] as byte[];
                }
            }
            catch
            {
                resxHash = null;
                return false;
            }
            finally
            {
                conn.Close();
            }
            return true;
        }
        #endregion
    }
}
