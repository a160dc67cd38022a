/*
 * Gives the base core a log4net-backed logger and a lazily created GlobalVars configuration, and
 * closes that logger after base disposal. It answers ShowMessage and AskQuestion notices through
 * the message box and passes every other notice kind to the base handler.
 */
using UTBase;
using UTBase.Core;
using RALLAREN.Core.Domain.Common;

namespace RALLAREN.Core.Core
{
    public class AppCore : CoreBase
    {
        private IGlobalVars _globalVars;

        private Log4NetAdapter _log4NetAdapter;

        public AppCore(int concurrency) : base(concurrency)
        {
        }


        protected override ILogger GetLogger()
        {
            // The adapter is kept in a field so that Dispose can later write its closing banner.
            _log4NetAdapter = new Log4NetAdapter();
            return _log4NetAdapter;
        }

        protected override AppConfigObject GetAppConfigObject()
        {
            if (_globalVars == null)
            {
                _globalVars = new GlobalVars();
            }

            // GlobalVars derives from AppConfigObject, so this cast yields the same instance and
            // is never null here.
            return _globalVars as AppConfigObject;
        }

        protected override void Dispose(bool disposing)
        {
            // The base disposes first, and then the logger's end banner is written.
            base.Dispose(disposing);

            if (_log4NetAdapter != null)
            {
                _log4NetAdapter.Close();
            }
        }

        #region 处理事务

        protected override NoticeResult OnProcessingAppNotice(AppNotice appNotice)
        {
            switch (appNotice.Content.Key)
            {
                case AppNoticeType.ShowMessage:
                    return ShowMessage(appNotice);
                case AppNoticeType.AskQuestion:
                    return AskQuestion(appNotice);
                default:
                    return base.OnProcessingAppNotice(appNotice);
            }
        }

        private NoticeResult ShowMessage(AppNotice appNotice)
        {
            _msgBox.ShowMessage(appNotice.Content.Data.ToString());
            // This result carries no payload, unlike AskQuestion, which returns the user's answer
            // as its third argument.
            return new AppNoticeResult(true, "", null);
        }

        private NoticeResult AskQuestion(AppNotice appNotice)
        {
            var result = _msgBox.AskQuestion(appNotice.Content.Data.ToString(), true);

            return new AppNoticeResult(true, "", result);
        }

        #endregion
    }
}
