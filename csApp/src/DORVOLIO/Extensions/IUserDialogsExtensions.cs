/*
 * Shows a red toast with the given message and duration, and returns the handle that Toast gives
 * back.
 */
using System;
using System.Drawing;
using Acr.UserDialogs;

namespace DORVOLIO.Extensions
{
    public static class IUserDialogsExtensions
    {
        public static IDisposable ErrorToast(this IUserDialogs dialogs, string title, string message, TimeSpan duration)
        {
            return dialogs.Toast(new ToastConfig(message)
            {
                BackgroundColor = Color.Red,
                Duration = duration
            });
        }
    }
}
