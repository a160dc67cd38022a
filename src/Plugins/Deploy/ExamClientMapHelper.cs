/*
 * Keeps a map from client identifiers to assigned numbers, loaded at construction from a text file
 * into the public Mapping dictionary. Each line holds a key and a value separated by whitespace,
 * and anything from # or ; onward is dropped. Keys are upper-cased when read and when appended.
 * Append adds lines to the end of the file and updates Mapping; Write appends to the file only;
 * WriteAll replaces both the dictionary and the whole file. All file access is serialized on a
 * static lock shared by every instance.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RALLAREN.Core.Plugins.Deploy
{
    public class ExamClientMapHelper
    {
        /// <summary>
        /// Guards every file read and write, and the dictionary swap in WriteAll, across all
        /// instances.
        /// </summary>
        private static object _synEcpidMap = new object();
        /// <summary>
        /// Held only by AppendToMapping; Append's callers already hold _synEcpidMap when it runs.
        /// </summary>
        private static object maplock = new object();

        private class ActionEventArgs
        {
            public string key { get; set; }
            public string Value { get; set; }
            public ActionEventArgs() { }
            public ActionEventArgs(string key, string value)
            {
                this.key = key;
                this.Value = value;
            }
        }
        private struct DecomposeRegex
        {
            /// <summary>
            /// Matches from the first # or ; to the end of the line, so "AA 06 #x" reduces to "AA
            /// 06 ".
            /// </summary>
            internal const string SignOrSemi = @"(\#|;).*";
            internal const string RegNumberSign = @"\#.*";
            internal const string RegSemicolon = @"\;.*";
            internal const string RegIpAddress = @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$";
            internal const string RegMacAddress = @"^([0-f]{2}\-){5}([0-f]{2})$";
            internal const string RegSpaces = @"\s+";
        }
        //空白字符的正则表达式
        private static readonly Regex regexSpace = new Regex(DecomposeRegex.RegSpaces, RegexOptions.IgnoreCase);
        //无效字符的正则表达式
        private static readonly Regex regexSimi = new Regex(DecomposeRegex.SignOrSemi, RegexOptions.IgnoreCase);
        //Mc地址的映射表
        public Dictionary<string, string> Mapping { get; private set; }
        private string _mapPath = string.Empty;
        /// <summary>
        /// 构造函数
        /// </summary>
        public ExamClientMapHelper(string mapPath)
        {
            // OpenOrCreate makes an empty file if none exists, so a new map starts empty instead
            // of throwing.
            this._mapPath = mapPath;
            //从文本获取指定IP，MAC的自定义序号
            Mapping = Read(_mapPath);
        }
        /// <summary>
        /// 对映射表达式文本的追加操作
        /// </summary>
        public void Append(string[] keys, string value)
        {
            // Passes AppendToMapping so each appended key also reaches Mapping.
            WriteMap(keys, value, AppendToMapping);
        }
        /// <summary>
        /// 对映射化达式文本的写操作
        /// </summary>
        public void Write(string[] keys, string value)
        {
            // With no callback only the file changes; Mapping picks up these lines only when the
            // file is read again.
            WriteMap(keys, value, null);
        }
        /// <summary>
        /// 对映射表达式重写
        /// </summary>
        public void WriteAll(Dictionary<string, string> mapping)
        {
            lock (_synEcpidMap)
            {
                // Stores the caller's dictionary itself as Mapping, so later changes to it by the
                // caller show up here.
                Mapping = mapping;
                WriteMaps(mapping);
            }
        }

        /// <summary>
        /// 内存映射更新
        /// </summary>
        private void AppendToMapping(ActionEventArgs args)
        {
            lock (maplock)
            {
                // The indexer overwrites, so an existing key takes the new value.
                this.Mapping[args.key.ToUpper()] = args.Value;
            }
        }
        /// <summary>
        /// 获取考试机对应的序号配置文件分配情况
        /// composition file format:
        ///相应机器MAC地址/相应机器IP地址   自定义序号号
        ///00-1B-7B-27-C9-76 06              #C201
        ///00-1B-7B-4E-D9-C0 07              #C202
        /// </summary>
        /// <returns>String Dictionary{string[] key,key}</returns>
        private Dictionary<string, string> Read(string mapPath)
        {
            lock (_synEcpidMap)
            {
                var storage = new Dictionary<string, string>();

                using (var msRead = new FileStream(mapPath, FileMode.OpenOrCreate, FileAccess.Read))
                using (var sr = new StreamReader(msRead, Encoding.Default))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Lines are trimmed first; when a key repeats, the later line wins.
                        MatchLine(line.Trim(), ref storage);
                    }
                }
                return storage;
            }
        }

        private void WriteMaps(Dictionary<string, string> cfgs)
        {
            lock (_synEcpidMap)
            {
                // Deleted because OpenOrCreate does not truncate, and a shorter rewrite would
                // otherwise leave old bytes at the end.
                if (File.Exists(_mapPath))
                {
                    File.Delete(_mapPath);
                }

                //打开文件流
                using (var fsWrite = new FileStream(_mapPath, FileMode.OpenOrCreate, FileAccess.Write))
                using (var swWrite = new StreamWriter(fsWrite, Encoding.Default))
                {
                    fsWrite.Seek(0, SeekOrigin.Begin);    //文件流游标定位到开头
                    string newCfg = null;
                    foreach (var strKey in cfgs.Keys)
                    {
                        // Each entry starts with CRLF, so the file begins with a blank line that
                        // Read skips. Keys are written as given, not upper-cased.
                        newCfg = string.Format("\r\n{0} {1}",
                                               strKey,
                                               cfgs[strKey]);

                        swWrite.Write(newCfg);
                    }
                }
            }
        }
        /// <summary>
        /// 域映射表达式中写
        /// </summary>
        /// <param name="keys">机器MC标识</param>
        /// <param name="value">分配值</param>
        /// <param name="mountBack">追加更新文本时是否同时对内存录入</param>
        private void WriteMap(string[] keys, string value, Action<ActionEventArgs> mountBack)
        {
            lock (_synEcpidMap)
            {
                // OpenWrite keeps the existing content, and seeking to the end turns every write
                // into an append.
                using (var fsWrite = File.OpenWrite(_mapPath))
                {
                    fsWrite.Seek(0, SeekOrigin.End);    //文件流游标定位到尾部
                    byte[] toWrite = null;
                    foreach (var key in keys)
                    {
                        // Each key gets its own line with the same value: keys {a, b} with "03"
                        // add "A 03" and "B 03".
                        toWrite = Encoding.Default.GetBytes(string.Format("\r\n{0} {1}",
                                                                           key.Trim().ToUpper(), value));

                        fsWrite.Write(toWrite, 0, toWrite.Length);
                        if (mountBack != null) mountBack(new ActionEventArgs(key.Trim().ToUpper(), value));
                    }
                    fsWrite.Close();
                }
            }
        }
        /// <summary>
        /// 正则匹配源文件每行文本
        /// </summary>
        /// <param name="line">每行文本</param>
        /// <param name="storage">存储</param>
        private void MatchLine(string line, ref Dictionary<string, string> storage)
        {
            line = regexSimi.Replace(line, "");
            if (string.IsNullOrEmpty(line)) return;    //该行为注释
            // Splits on whitespace runs; a single-token line is ignored, and tokens past the
            // second are dropped ("AA 06 extra" gives AA → 06).
            string[] pair = regexSpace.Split(line);//匹配空白字符的正则表达式
            if (pair.Length >= 2)
            {
                storage[pair[0].ToUpper()] = pair[1];
            }
        }
    }
}
