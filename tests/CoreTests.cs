using System;
using System.IO;
using System.Net.Http;
using RALLAREN.Core.Domain.Common;
using RALLAREN.Core.Domain.Model;
using UTBase.Core;
using Xunit;

namespace RALLAREN.Tests
{
    public class CoreTests
    {
        [Fact]
        public void Start_BootsEveryPluginAndServesTheSite()
        {
            using (var app = new TestApp())
            {
                File.WriteAllText(Path.Combine(app.Root, "Site", "hello.txt"), "hello site");
                var http = (HttpInfo)app.Notify("IndyHttp", Notice4IndyHttp.GetDeployHttp).ResultObj;
                Assert.Equal("127.0.0.1", http.IP);
                string body = null;
                using (var client = new HttpClient())
                {
                    for (int i = 0; i < 50 && body == null; i++)
                    {
                        try { body = client.GetStringAsync(string.Format("http://{0}:{1}/hello.txt", http.IP, http.Port)).Result; }
                        catch (AggregateException) { System.Threading.Thread.Sleep(100); }
                    }
                }
                Assert.Equal("hello site", body);
            }
        }
    }
}
