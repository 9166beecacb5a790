/*
 * Declares a bindable person view model with settable title and name parts and a read-only
 * FullName.
 */
using System.ComponentModel;

using TordeNia.Widget.Common.ViewModels;

namespace TordeNia.Widget.ViewModels
{
    public interface IPersonViewModel: IViewModel, INotifyPropertyChanged
    {
        string FirstName { get; set; }

        string LastName { get; set; }

        string Title { get; set; }

        string FullName { get;}

    }
}
