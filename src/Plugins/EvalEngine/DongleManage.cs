/*
 * Wraps three native libraries in static methods that run each native call under one shared lock
 * and report failures as exceptions or sentinel values. Presence comes from IdgExists and is
 * cached once true. ReadPassword reads a fixed 30-character string through DckReadString.
 * InitVerifyData gives the native Init a managed AES callback (Decrypt), and GetVerifyPassword,
 * CheckAllPassword and GetCurTime call other exports of that same module.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace RALLAREN.Core.Plugins.EvalEngine
{
    /// <summary>
    /// 加密锁管理
    /// </summary>
    public class KernelImpl
    {
        /// <summary>
        /// Every wrapper method below takes this lock, so no two of them reach native code at once
        /// across threads; the extern declarations take no lock when called directly.
        /// </summary>
        private static object _engineLock = new object();
        /// <summary>
        /// Once this becomes true it stays true for the life of the process, while false leaves the
        /// next read to query the hardware again.
        /// </summary>
        private static bool _haspIsExist = false;

        [DllImport("IdgLicense.dll", CharSet = CharSet.Auto)]
        public static extern bool IdgExists();

        /// <summary>
        /// [C++]int WINAPI DckReadString(char* sb, size_t len);
        /// </summary>
        /// <param name="sb">[out]sb 获取字符串</param>
        /// <param name="len">[in] 字符串长度</param>
        /// <returns>返回码</returns>
        [DllImport("HLCheckR.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int DckReadString(StringBuilder sb, uint len);

        /// <summary>
        /// 评卷组初始化
        /// </summary>
        [DllImport("..\\Tools\\Kernel\\UtDongle.dll", EntryPoint = "#5", CharSet = CharSet.Ansi)]
        public static extern int Init(string timeData, AESDecrypt fun);

        /// <summary>
        /// 动态生成密码
        /// </summary>
        [DllImport("..\\Tools\\Kernel\\UtDongle.dll", EntryPoint = "#6", CharSet = CharSet.Ansi)]
        public static extern int GetCurPwd([MarshalAs(UnmanagedType.LPArray)]byte[] password, ref int len);

        /// <summary>
        /// 使用得到Key密钥
        /// </summary>
        /// <param name="key">key</param>
        [DllImport("..\\Tools\\Kernel\\UtDongle.dll", EntryPoint = "#14", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetParam(string key, byte[] value, ref int len, string pUserData);

        /// <summary>
        /// 验证加密锁是否与数据库内密码相同
        /// </summary>
        [DllImport("..\\Tools\\Kernel\\UtDongle.dll", EntryPoint = "#15", CharSet = CharSet.Ansi)]
        public static extern bool CheckAllPwd(string password);

        /// <summary>
        /// Callback signature handed to Init; Decrypt supplies the body, taking Base64 cipher text
        /// and a key string.
        /// </summary>
        public delegate string AESDecrypt(string toDecrypt, string keyStore);

        /// <summary>
        /// 加密锁是否存在
        /// </summary>
        private static bool HASPIsExists
        {
            get
            {
                // Skips IdgExists after the first true; for example reads returning false, false,
                // true mean every later read returns true with no native call.
                _haspIsExist = _haspIsExist ? _haspIsExist : IdgExists();
                return _haspIsExist;
            }
        }

        /// <summary>
        /// 初始化加密锁
        /// </summary>
        public static void InitEngine()
        {
            lock (_engineLock)
            {
                // The exception leaves the lock statement, which releases the lock as it unwinds.
                if (!HASPIsExists)
                    throw new Exception("加密锁不存在");
            }
        }

        /// <summary>
        /// 读取加密锁密码
        /// </summary>
        public static string ReadPassword()
        {
            try
            {
                // The StringBuilder capacity and the len argument on the next call are both 30 and
                // must stay equal.
                var sb = new StringBuilder(30);//30表示读的字符串大小，固定为30
                int code;
                lock (_engineLock)
                {
                    code = DckReadString(sb, 30);
                    // A nonzero code is thrown with the code as its message so the catch below
                    // embeds it; code 5, for example, yields a message ending in "返回码：5".
                    if (code != 0)//未接收到00时候
                        throw new Exception(code.ToString());
                }
                return sb.ToString();
            }
            catch (Exception err)
            {
                // Every failure, including a library that cannot be loaded, is rewrapped here, so
                // callers get only this message and lose the original exception type.
                throw new Exception(string.Format("读取加密锁密码时发生异常!返回码：{0}", err.Message));
            }
        }

        /// <summary>
        /// 加密狗是否存在
        /// </summary>
        /// <returns>是否存在</returns>
        public static bool CheckDongleExist()
        {
            try
            {
                lock (_engineLock)
                {
                    return HASPIsExists;
                }
            }
            catch (Exception err)
            {
                // Only exceptions from IdgExists land here; an absent dongle simply returns false.
                throw new Exception(string.Format("获取加密狗是否存在发生异常!返回码:{0}", err.Message));
            }
        }

        /// <summary>
        /// 初始化验证所需数据
        /// </summary>
        /// <param name="data">试卷组至针生成的校验码</param>
        /// <returns>【1：成功 0：错误；2：错误】</returns>
        public static bool InitVerifyData(string data)
        {
            // A fresh delegate wrapping Decrypt is built on each call and handed to the native
            // Init.
            AESDecrypt aesDecrypt = (string toDecrypt, string keyStore) => Decrypt(toDecrypt, keyStore);
            lock (_engineLock)
            {
                // Only a native return of 1 counts as success; any other code, such as 0 or 2,
                // gives false.
                return Init(data, aesDecrypt) == 1;
            }
        }

        /// <summary>
        /// 读取验证密码
        /// </summary>
        /// <returns>【""：错误；其他：验证密码】</returns>
        public static string GetVerifyPassword()
        {
            lock (_engineLock)
            {
                var s = string.Empty;
                // len enters as the buffer size 24 and the native side may change it.
                int len = 24;
                var pwd = new byte[len];
                if (GetCurPwd(pwd, ref len) == 1)
                {
                    // Decodes the whole 24-byte buffer as ASCII, independent of the len value
                    // returned.
                    s = Encoding.ASCII.GetString(pwd);
                }
                else
                {
                    // An empty string is the failure sentinel; a non-1 native code raises no
                    // exception.
                    s = string.Empty;
                }

                return s;
            }
        }

        /// <summary>
        /// 密码校验
        /// </summary>
        /// <param name="password">试卷组密码【Task中的Password】</param>
        /// <returns>【true:成功 false:失败】</returns>
        public static bool CheckAllPassword(string password)
        {
            lock (_engineLock)
            {
                var allPwd = false;
                allPwd = CheckAllPwd(password);
                return allPwd;
            }
        }

        /// <summary>
        /// 获取动态时间
        /// </summary>
        /// <returns>时间</returns>
        public static DateTime GetCurTime()
        {
            lock (_engineLock)
            {
                var data = new byte[100];
                int icount = 100;
                // icount enters as the buffer size 100 and comes back as the byte count written,
                // which the copy below uses to trim the buffer.
                GetParam("cur_time", data, ref icount, "");
                var realdata = new byte[icount];
                Array.Copy(data, realdata, icount);
                // The parameter is read as ASCII decimal seconds; non-numeric text makes
                // Convert.ToInt32 throw, and that exception passes out through the lock.
                int curTime = Convert.ToInt32(Encoding.ASCII.GetString(realdata));
                // Converting 1970-01-01 to local time and back to universal yields the Unix epoch
                // with Kind Utc.
                DateTime dateTime = System.TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1)).ToUniversalTime();//当前时区时间
                dateTime = dateTime.AddSeconds(curTime);
                // Example: cur_time "3600" gives 1970-01-01 01:00:00, then 09:00:00 after this
                // 8-hour shift; the Kind stays Utc.
                dateTime = dateTime.AddHours(8);
                return dateTime;
            }
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="toDecrypt">密文</param>
        /// <param name="keyStore">密钥</param>
        private static string Decrypt(string toDecrypt, string keyStore)
        {
            // The UTF-8 bytes of keyStore become the AES key, so the string must encode to 16, 24
            // or 32 bytes or setting Key throws.
            var keyArray = Encoding.UTF8.GetBytes(keyStore);
            var toEncryptArray = Convert.FromBase64String(toDecrypt);
            var rDel = new System.Security.Cryptography.RijndaelManaged();
            rDel.Key = keyArray;
            // ECB with PKCS7 and no IV; the input must be valid Base64 and a whole number of
            // 16-byte blocks, or FromBase64String or TransformFinalBlock throws.
            rDel.Mode = System.Security.Cryptography.CipherMode.ECB;
            rDel.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            var cTransform = rDel.CreateDecryptor();
            var resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0,
                toEncryptArray.Length);
            // The plaintext bytes are read as UTF-8 and returned to the native caller through the
            // delegate.
            return Encoding.UTF8.GetString(resultArray, 0, resultArray.Length);
        }
    }
}
