using System;
using System.ComponentModel;

namespace Core.ApiInterfaces
{
    /// <summary>
    /// One user code row with change notification. Pin and PinConfirmed are two separate entries.
    /// HasChanges and the three Is...Enabled members are get-only.
    /// </summary>
    public interface IUserCodeSettings : INotifyPropertyChanged
    {
        int UserId { get; set; }
        UserCodeState State { get; set; }
        bool Delete { get; set; }
        bool Disable { get; set; }

        String Pin { get; set; }

        String PinConfirmed { get; set; }

        bool HasChanges { get; }

        bool IsPinEnabled { get; }

        bool IsDeleteCheckboxEnabled { get; }

        bool IsDisableCheckboxEnabled { get; }
    }
}
