/*
 * Holds one ICombiBApi obtained from CombiBApiFactory when the service is built, plus a bindable
 * IsOnlyAuditImport flag that raises PropertyChanged on every set. CancelConnection only raises
 * CancelProgMode, and subscribers do the cancelling.
 */
using System;
using Microsoft.Practices.Prism.ViewModel;
using Core.ApiInterfaces;
using CombiBApi;
using Common.UIServiceInterfaces;

namespace Common.UIServices
{
    public class CombiBApiService : NotificationObject , ICombiBApiService
    {
        public ICombiBApi CombiBApi
        {
            get;
            private set;
        }

        private bool _isOnlyAuditImport;
        public bool IsOnlyAuditImport
        {
            get
            {
                return _isOnlyAuditImport;
            }
            set
            {
                _isOnlyAuditImport = value;
                RaisePropertyChanged(() => IsOnlyAuditImport);
            }

        }

        /// <summary>
        /// Starts with an empty delegate, so CancelConnection can raise it without a null check
        /// when nothing has subscribed.
        /// </summary>
        public event EventHandler CancelProgMode = delegate { };

        public void CancelConnection()
        {
            CancelProgMode(this, EventArgs.Empty);
        }

        public CombiBApiService()
        {
            this.CombiBApi = CombiBApiFactory.GetCombiBApi();

        }
    }
}
