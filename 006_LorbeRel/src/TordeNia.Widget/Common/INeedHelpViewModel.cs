/*
 * Help view model exposing two bindable commands: learn more and mail to.
 */
using System.Windows.Input;

namespace TordeNia.Widget.Common
{
	public interface INeedHelpViewModel
	{
		ICommand LearnMoreHereCommand { get; }
        ICommand MailToCommand { get; }
    }
}
