/*
 * Contract for a notifying view model that reports a chosen coded term through an event carrying
 * that term.
 */
using TordeNia.DataAccess.ReferenceData;
using TordeNia.Widget.Common.ViewModels;
using System;
using System.ComponentModel;

namespace TordeNia.Widget.MessageTemplates
{
    public interface IAdditionalCodeSelectionViewModel : IViewModel, INotifyPropertyChanged
    {
        event EventHandler<CodedTerm> CodeChanged;
    }
}
