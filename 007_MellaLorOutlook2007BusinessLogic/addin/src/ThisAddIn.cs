using System;
using Autofac;
using MellaLor.Outlook2007.BusinessLogic;
using MellaLor.Outlook2007.BusinessLogic.Interfaces;
using MellaLor.Outlook2007.Wrappers;
using MellaLor.Utilities.Services;
using Microsoft.Office.Interop.Outlook;

namespace MellaLor.Outlook2007
{
    /// <summary>The running add-in, as the wrappers reach it (the Globals of an Office add-in).</summary>
    public static class Globals
    {
        public static ThisAddIn ThisAddIn { get; internal set; }
    }

    /// <summary>
    /// The add-in Outlook loads. On start-up it builds the container 007's Presenter takes its services
    /// from (the item store, the Redemption session and the bus client OutlookContentManagerService),
    /// creates the Presenter and hooks the Outlook events the Presenter's jobs answer (OutlookEvents).
    /// </summary>
    public class ThisAddIn
    {
        // The bus account of the add-in; run/start-bus.sh registers it.
        internal const string JabberUser = "OUTLOOK_USER_PLACEHOLDER";
        internal const string JabberPassword = "OUTLOOK_PASSWORD_PLACEHOLDER";

        private OutlookEvents _events;

        public ThisAddIn(Application application)
        {
            Application = application;
        }

        public Application Application { get; private set; }

        public IContainer Container { get; private set; }

        public Presenter Presenter { get; private set; }

        public IContentManagerService ContentManagerService
        {
            get { return Container.Resolve<IContentManagerService>(); }
        }

        public ISession RDOSession
        {
            get { return Presenter.RDOSession; }
        }

        public void ThisAddIn_Startup(object sender, EventArgs e)
        {
            Globals.ThisAddIn = this;

            var builder = new ContainerBuilder();
            builder.RegisterInstance(new OutlookItemStore(Application)).As<IItemStore>();
            builder.RegisterInstance(new RedemptionSession(Application.Session)).As<ISession>();
            builder.Register(c => new OutlookContentManagerService(JabberUser, JabberPassword)).As<IContentManagerService>().SingleInstance();
            Container = builder.Build();

            Presenter = new Presenter(Container);
            _events = new OutlookEvents(this);
        }

        public void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            _events.Unhook();
            Container.Dispose();
        }
    }
}
