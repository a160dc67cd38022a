// Stand-in for the UTBase plugin framework (outside code, not part of this product).
// Notice content, notice results and system notices.
namespace UTBase.Core
{
    /// <summary>Payload of a notice: a numeric key, data and an optional tag.</summary>
    public class AppNoticeContent
    {
        public AppNoticeContent(int key, object data)
            : this(key, data, null)
        {
        }

        public AppNoticeContent(int key, object data, object tag)
        {
            Key = key;
            Data = data;
            Tag = tag;
        }

        public int Key { get; private set; }

        public object Data { get; private set; }

        public object Tag { get; private set; }
    }

    /// <summary>Outcome of a notice.</summary>
    public class NoticeResult
    {
        protected NoticeResult(bool result, string message, object resultObj)
        {
            Result = result;
            Message = message;
            ResultObj = resultObj;
        }

        public bool Result { get; protected set; }

        public string Message { get; protected set; }

        public object ResultObj { get; protected set; }
    }

    /// <summary>Mutable notice result that handlers fill in.</summary>
    public class AppNoticeResult : NoticeResult
    {
        public AppNoticeResult(bool result, string message, object resultObj)
            : base(result, message, resultObj)
        {
        }

        /// <summary>Sets Result; Message becomes empty and ResultObj null.</summary>
        public void ResetResult(bool result)
        {
            ResetResult(result, string.Empty, null);
        }

        /// <summary>Sets Result and Message; ResultObj becomes null.</summary>
        public void ResetResult(bool result, string message)
        {
            ResetResult(result, message, null);
        }

        public void ResetResult(bool result, string message, object resultObj)
        {
            Result = result;
            Message = message;
            ResultObj = resultObj;
        }
    }

    /// <summary>Keys of the system notices the host understands.</summary>
    public static class AppNoticeType
    {
        public const int ShowMessage = 1;
        public const int AskQuestion = 2;
    }

    /// <summary>A notice sent to the host with CoreBase.SyncNotify.</summary>
    public class AppNotice
    {
        public AppNotice(NoticeType type, int target, object sender, object tag, AppNoticeContent content)
        {
            Type = type;
            Target = target;
            Sender = sender;
            Tag = tag;
            Content = content;
        }

        public NoticeType Type { get; private set; }

        public int Target { get; private set; }

        public object Sender { get; private set; }

        public object Tag { get; private set; }

        public AppNoticeContent Content { get; private set; }
    }
}
