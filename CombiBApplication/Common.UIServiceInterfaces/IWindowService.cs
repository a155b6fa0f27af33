/*
 * Shows and closes a progress message with a cancel action, and shows the language window.
 */
using System;

namespace Common.UIServiceInterfaces
{
    public interface IWindowService
    {
        void ShowProgressMessage(Action<object> actionCanceled);

        void ShowLanguageWindow();

        void CloseProgressMessage();
    }
}
