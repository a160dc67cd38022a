// 插件中以 ExamInfo.TaskInfo 引用任务模型
global using ExamInfo = RALLAREN.Core.Domain.Model.ExamInfo;
