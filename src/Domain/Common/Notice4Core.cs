/*
 * Core prompt codes for showing a message or asking a question.
 */
namespace RALLAREN.Core.Domain.Common
{
    public enum Notice4Core
    {
        ShowMessage = 1,
        AskQuestion = 2,
    }
}
