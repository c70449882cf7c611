/*
 * View model for a warning dialog that adds only a DoNotShowAgain flag.
 */
using GalteZo.Core;
using GalteZo.Properties;

namespace GalteZo.ViewModels
{
    public class WarningWindowViewModel : DialogPopupViewModel
    {
        public bool DoNotShowAgain { get; set; }}
}
