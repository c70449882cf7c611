using System;
using GalteZo.Properties;
using GalteZo.ViewModels;

namespace GalteZo.Core
{
    /// <summary>
    /// Shows a caught exception to the user in the error box.
    /// </summary>
    public static class ExceptionHandler
    {
        public static void HandleException(Exception ex)
        {
            ShowErrorBox.ShowError(Resources.ApplicationError, ex.GetType().Name, ex.Message, ex.ToString(), true);
        }
    }
}
