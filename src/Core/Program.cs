/*
 * Parses the command line, may move the shared root folder, then either writes seed data and exits
 * or builds the core, runs it until Run returns and disposes it. Start creates the core sized by
 * the processor count, loads the plugin configuration that sits beside the executable, then
 * initializes it.
 */
using System;
using System.IO;
using RALLAREN.Core.Domain.Common;

namespace RALLAREN.Core.Core
{
    /// <summary>
    /// 监考机核心程序入口
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// 随程序发布的插件配置
        /// </summary>
        public static string PluginConfigFile
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Plugins.xml"); }
        }

        /// <summary>
        /// RALLAREN [根目录]：启动并运行至退出；RALLAREN seed [根目录]：写入一个演示任务（管理中心下发的替身）
        /// </summary>
        public static int Main(string[] args)
        {
            // Example: arguments "seed D" give rootIndex 1 and root D; a lone "D" gives rootIndex
            // 0 and root D; no arguments keep the default root.
            bool seed = args.Length > 0 && args[0] == "seed";
            int rootIndex = seed ? 1 : 0;
            if (args.Length > rootIndex)
            {
                AppDirectory.RootPath = Path.GetFullPath(args[rootIndex]);
            }
            if (seed)
            {
                RALLAREN.Tools.Seed.SeedTool.Run(AppDirectory.RootPath);
                return 0;
            }

            using (AppCore core = Start())
            {
                core.Run();
            }
            return 0;
        }

        /// <summary>
        /// 创建核心，加载插件配置并初始化全部工具与插件
        /// </summary>
        public static AppCore Start()
        {
            AppCore core = new AppCore(Environment.ProcessorCount);
            core.LoadConfig(PluginConfigFile);
            core.Initialize();
            return core;
        }
    }
}
