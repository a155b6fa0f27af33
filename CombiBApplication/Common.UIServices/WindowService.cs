/*
 * Manages two message views, a language window and a progress message, that share one message
 * region. The constructor resolves both views from the container, adds them to the region and
 * deactivates them, so later navigation finds views that already exist. The public show and close
 * methods run their work on the supplied dispatcher because region changes touch UI objects. The
 * show calls wait until the work is done, while the close call is only queued.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Unity;
using Common.Controls;
using Common.UIServiceInterfaces;
using Common.UserInterface;

namespace Common.UIServices
{
    public class WindowService : IWindowService
    {
        private readonly IUnityContainer _container;
        private readonly IRegionManager _regionManager;
        private readonly Dispatcher _dispatcher;

        public WindowService(IUnityContainer container, 
            IRegionManager regionManager,
            Dispatcher dispatcher)
        {
            _container = container;
            _regionManager = regionManager;
            _dispatcher = dispatcher;

            InitializeAllWindowControls();
        }

        private void InitializeAllWindowControls()
        {
            Language languageWindow = _container.Resolve<Language>();
            ProgressMessage progress = _container.Resolve<ProgressMessage>();
            _regionManager.AddToRegion(RegionNames.MessageRegion, languageWindow);
            _regionManager.AddToRegion(RegionNames.MessageRegion, progress);

            //Hide the controls
            _regionManager.Regions[RegionNames.MessageRegion].Deactivate(languageWindow);
            _regionManager.Regions[RegionNames.MessageRegion].Deactivate(progress);
        }

        public void ShowProgressMessage(Action<object> actionCanceled)
        {
            _dispatcher.Invoke(new Action(() => ShowProgressMessageInternal(actionCanceled)));
        }

        public void ShowLanguageWindow()
        {
            _dispatcher.Invoke(new Action(() => ShowLanguageWindowInternal()));
        }

        public void CloseProgressMessage()
        {
            _dispatcher.BeginInvoke(new Action(CloseProgressMessageInternal));
        }

        private void CloseProgressMessageInternal()
        {
            // Looks only at the first active view, so the progress message is closed only when it
            // is that view; otherwise nothing changes.
            ProgressMessage progressViewObject = _regionManager.Regions[RegionNames.MessageRegion].ActiveViews.FirstOrDefault() as ProgressMessage;
            if (progressViewObject != null)
            {
                _regionManager.Regions[RegionNames.MessageRegion].Deactivate(progressViewObject);
            }
        }

        private void ShowLanguageWindowInternal()
        {
            // Uses the view's type name as the navigation target.
            _regionManager.RequestNavigate(RegionNames.MessageRegion, new Uri(typeof(Language).Name, UriKind.Relative));
        }


        private void ShowProgressMessageInternal(Action<object> actionCanceled)
        {
            _regionManager.RequestNavigate(RegionNames.MessageRegion, new Uri(typeof(ProgressMessage).Name, UriKind.Relative));
            // After navigating, finds the progress view among all region views by exact type. It
            // then replaces its view model's cancel command with one that wraps the caller's
            // action, so each show can use a different cancel handler.
            ProgressMessage progressViewObject = (ProgressMessage)_regionManager.Regions[RegionNames.MessageRegion].Views.Where(view=>view.GetType()==typeof(ProgressMessage)).FirstOrDefault();
            ((ProgressMessage)(progressViewObject.DataContext)).OnCancelClickCommand = new DelegateCommand<object>(actionCanceled);
        }
    }
}
