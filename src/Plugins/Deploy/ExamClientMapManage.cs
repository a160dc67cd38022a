/*
 * Static front over a single ExamClientMapHelper that assigns and changes per-client EcpIds.
 * Initialize must run first, because every other member dereferences _mapHelper. AssignEcpId
 * returns the first configured number among the given keys, or else the lowest unused number from
 * 01 to 99, which it appends under every key. GetAllCfgs takes a snapshot so that SaveClientIdCfgs
 * can tell which keys were added afterwards when it rewrites the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALLAREN.Core.Domain.Common;

namespace RALLAREN.Core.Plugins.Deploy
{
    /// <summary>
    /// 考试机配置管理(考试机号等)
    /// </summary>
    public class ExamClientMapManage
    {
        private static object _synAssigneECPId = new object();
        private static ExamClientMapHelper _mapHelper = null;
        /// <summary>
        /// Snapshot of Mapping taken at the last GetAllCfgs call.
        /// </summary>
        private static Dictionary<string, string> _mapingcopy = new Dictionary<string, string>();
        public static void Initialize(string mapPath)
        {
            _mapHelper = new ExamClientMapHelper(mapPath);
        }
        /// <summary>
        /// Keys are trimmed and upper-cased to match stored keys; the first hit wins, and it
        /// returns "" when none match.
        /// </summary>
        private static string GetCfgEcpId(string[] keys)
        {
            foreach (string key in keys)
            {
                if (_mapHelper.Mapping.ContainsKey(key.Trim().ToUpper()))
                {
                    return _mapHelper.Mapping[key.Trim().ToUpper()];
                }
            }
            return string.Empty;
        }
        public static string AssignEcpId(string[] keys)
        {
            string ecpId = GetCfgEcpId(keys);
            if (string.IsNullOrEmpty(ecpId))
            {
                // A new number is allocated only when none of the keys is already configured.
                ecpId = GetValidECPId(keys);
            }
            return ecpId;
        }
        public static void UpdateEcpId(string key, string id)
        {
            // The key is stored exactly as passed, while GetCfgEcpId looks keys up upper-cased.
            if (!_mapHelper.Mapping.ContainsKey(key))
            {
                _mapHelper.Mapping.Add(key, id);
            }
            else {
                _mapHelper.Mapping[key] = id;
            }
            _mapHelper.WriteAll(_mapHelper.Mapping);
        }
        public static Dictionary<string, string> GetAllCfgs()
        {
            CloneMapping();
            // Returns the live Mapping, not the snapshot just taken.
            return _mapHelper.Mapping;
        }
        public static void ExchangeCfgEcpInfo(string srcMckey, string desMckey)
        {
            // Throws KeyNotFoundException if either key is missing; only memory changes until a
            // later WriteAll.
            string tmp = _mapHelper.Mapping[srcMckey];
            _mapHelper.Mapping[srcMckey] = _mapHelper.Mapping[desMckey];
            _mapHelper.Mapping[desMckey] = tmp;
        }
        private static void CloneMapping()
        {
            _mapingcopy.Clear();
            foreach (string tmpValue in _mapHelper.Mapping.Keys)
            {
                _mapingcopy[tmpValue] = _mapHelper.Mapping[tmpValue];
            }
        }
        public static void SaveClientIdCfgs(SortedDictionary<string, string> cfgs)
        {
            // Keeps keys added since the snapshot, then lets cfgs override; values are padded to
            // two digits. With snapshot {A:01}, mapping {A:01, B:2} and cfgs {A:5}, it writes
            // {B:02, A:05}, so snapshot keys absent from cfgs are dropped.
            Dictionary<string, string> dicChanged = new Dictionary<string, string>();
            foreach (string tmp in _mapHelper.Mapping.Keys)
            {
                if (!_mapingcopy.ContainsKey(tmp))
                {
                    dicChanged[tmp] = _mapHelper.Mapping[tmp].PadLeft(2, '0');
                }
            }
            foreach (string key in cfgs.Keys)
            {
                dicChanged[key] = cfgs[key].PadLeft(2, '0');
            }

            _mapHelper.WriteAll(dicChanged);
        }

        private static string GetValidECPId(string[] keys)
        {
            string assignedECPID = string.Empty;
            lock (_synAssigneECPId)
            {
                string tmpID = string.Empty;
                // Tries "01" to "99" in order; ContainsValue scans every entry on each try.
                for (int i = 0; i < 99; i++)
                {
                    tmpID = (i + 1).ToString("d2");
                    if (!_mapHelper.Mapping.ContainsValue(tmpID))
                    {
                        assignedECPID = tmpID;
                        break;
                    }
                }

                if (string.IsNullOrEmpty(assignedECPID))
                {
                    // All 99 numbers are in use, so the caller's catch reports failure.
                    throw new Exception("GetValidECPId,分配考试机号失败!");
                }

                // Appended inside the lock, so the next caller sees the number in Mapping and
                // skips it.
                _mapHelper.Append(keys, assignedECPID);
            }

            return assignedECPID;
        }
    }
}
